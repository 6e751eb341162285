#pragma warning disable 1591, 0465

namespace ColorDialogLibrary
{
    internal sealed partial class ColorDialogEvents_EventProvider
    {
        /// <summary>
        /// Implemented explicitly, since a public event named OnApply would clash with the
        /// add_OnApply and remove_OnApply methods that it calls.
        /// </summary>
        event ColorDialogEvents_OnApplyEventHandler ColorDialogEvents_Event.OnApply
        {
            add
            {
                add_OnApply(value);
            }
            remove
            {
                remove_OnApply(value);
            }
        }

        /// <summary>
        /// Called by Dispose: unadvises every sink still advised, then drops the connection point
        /// and the list, so that a later add_OnApply starts afresh through Init.
        /// </summary>
        public void Finalize()
        {
            lock(this)
            {
                if (m_ConnectionPoint == null)
                    return;

                foreach (ColorDialogEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                {
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                }
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
