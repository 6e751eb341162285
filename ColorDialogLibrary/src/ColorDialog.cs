/*
 * Declares the managed view of a COM color dialog object: a creatable class, its dual property
 * interface, a page enum, and an IDispatch event interface, plus the plumbing that turns the
 * object's OnApply callbacks into a .NET event. Execute and the properties have no managed bodies,
 * so each call goes to the COM object under the DispId shown. Subscribing to OnApply goes through
 * ColorDialogEvents_EventProvider. On the first subscription it finds the object's connection
 * point, then gives each handler its own ColorDialogEvents_SinkHelper, advises it and keeps it in
 * a list until a matching remove unadvises it. The provider's connection point and sink list are
 * shared state guarded by lock(this) and are reset when the last handler leaves.
 */
#pragma warning disable 1591

namespace ColorDialogLibrary
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Creating this class asks COM for the object registered under the Guid below, and every
    /// extern member is forwarded by the runtime to that object. ComSourceInterfaces names
    /// ColorDialogEvents as the interface the object fires its events through.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ColorDialogEvents))]
    [Guid("06666549-69A7-447F-B7BA-FF40FD6D4EC0")]
    public class ColorDialogClass : IColorDialog, ColorDialog, ColorDialogEvents_Event
    {
        /// <summary>
        /// The DispId must match the one on IColorDialog.Execute, since late-bound callers dispatch
        /// by this number.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(203)]
        public virtual extern bool Execute();

        /// <summary>
        /// Getter and setter both cross to the COM object, so reading a value back returns what the
        /// object reports, not a managed copy.
        /// </summary>
        [DispId(201)]
        public virtual extern bool ApplyButtonVisible
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(202)]
        public virtual extern int ARGBColor
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// ARGBColor and RGBColor both travel as plain int, so how channels are packed into those
        /// 32 bits is decided on the COM side, not here.
        /// </summary>
        [DispId(205)]
        public virtual extern int RGBColor
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(206)]
        public virtual extern ColorDialogPages ActivePage
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(207)]
        public virtual extern int PaletteIndex
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(208)]
        public virtual extern int PaletteColorIndex
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(209)]
        public virtual extern string Title
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Adding or removing a handler here is routed through ColorDialogEvents_Event to
        /// ColorDialogEvents_EventProvider, which connects a sink to the object rather than storing
        /// the delegate in this class.
        /// </summary>
        public virtual extern event ColorDialogEvents_OnApplyEventHandler OnApply;
    }

    /// <summary>
    /// Values cross to the COM object as their integers, so the explicit numbers must be kept if
    /// members are renamed or reordered; otherwise ActivePage selects a different page.
    /// </summary>
    [GuidAttribute("C2CD0FE1-21CD-4BD2-8518-520CF3BC4697")]
    public enum ColorDialogPages
    {
        cdpHSBBrightness = 0,

        cdpHSBWheel = 1,

        cdpHSBHue = 2,

        cdpRGB3DAdditive = 3,

        cdpCMY3DSubtractive = 4,

        cdpPalettes = 5
    }

    /// <summary>
    /// A dual interface, callable through its vtable or through IDispatch by DispId. FHidden keeps
    /// it out of type browsers, since callers normally use ColorDialog instead.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FHidden)]
    [Guid("17AE2726-47DC-486F-927C-E4D842B98ADB")]
    public interface IColorDialog
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(203)]
        bool Execute();

        [DispId(201)]
        bool ApplyButtonVisible
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(202)]
        int ARGBColor
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(205)]
        int RGBColor
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(206)]
        ColorDialogPages ActivePage
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(207)]
        int PaletteIndex
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(208)]
        int PaletteColorIndex
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(209)]
        string Title
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
    }

    /// <summary>
    /// It shares IColorDialog's Guid and adds the event interface. CoClass lets code write new
    /// ColorDialog(), which creates a ColorDialogClass and returns it through this interface.
    /// </summary>
    [ComImport]
    [Guid("17AE2726-47DC-486F-927C-E4D842B98ADB")]
    [CoClass(typeof(ColorDialogClass))]
    public interface ColorDialog : IColorDialog, ColorDialogEvents_Event
    {
    }

    /// <summary>
    /// ComVisible(false) keeps the delegate managed-only; COM never sees it and reaches handlers
    /// only through a sink's OnApply.
    /// </summary>
    [ComVisible(false)]
    public delegate void ColorDialogEvents_OnApplyEventHandler();

    /// <summary>
    /// The object calls this interface only through IDispatch. DispId 201 here does not clash with
    /// ApplyButtonVisible, because each interface has its own dispatch numbers.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("8F9A4906-0B82-4B19-AA44-18B061B634B6")]
    public interface ColorDialogEvents
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(201)]
        void OnApply();
    }

    /// <summary>
    /// ComEventInterface tells the runtime to build ColorDialogEvents_EventProvider, passing it the
    /// COM object, whenever a handler is added to or removed from OnApply.
    /// </summary>
    [ComEventInterface(typeof(ColorDialogEvents), typeof(ColorDialogEvents_EventProvider))]
    public interface ColorDialogEvents_Event
    {
        event ColorDialogEvents_OnApplyEventHandler OnApply;
    }

    /// <summary>
    /// ClassInterface None exposes the sink to COM only as ColorDialogEvents, so the object's
    /// OnApply call lands on the method below.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class ColorDialogEvents_SinkHelper : ColorDialogEvents
    {
        /// <summary>
        /// Each sink wraps exactly one handler and keeps the cookie Advise returned, which Unadvise
        /// needs later.
        /// </summary>
        public ColorDialogEvents_OnApplyEventHandler m_OnApplyDelegate;
        public int m_dwCookie;

        /// <summary>
        /// Both fields start empty. add_OnApply fills the cookie through Advise and only then sets
        /// the delegate.
        /// </summary>
        internal ColorDialogEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnApplyDelegate = null;
        }

        public void OnApply()
        {
            // Without this check, a callback arriving before the delegate is set would throw
            // inside a COM call.
            if (m_OnApplyDelegate != null)
                m_OnApplyDelegate();
        }
    }

    internal sealed partial class ColorDialogEvents_EventProvider : ColorDialogEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once by the constructor and used only by Init, so no connection is made until
        /// someone subscribes.
        /// </summary>
        private UCOMIConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds every live sink, one per add_OnApply call, so that remove can find the cookie to
        /// unadvise; null whenever no handler is attached.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null both before the first add and after the last remove; add_OnApply treats null as the
        /// signal to call Init.
        /// </summary>
        private UCOMIConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Called only from add_OnApply while the lock is held, so the connection point and list
        /// are created together and no two threads run it at once.
        /// </summary>
        private void Init()
        {
            // This GUID must stay equal to the Guid on ColorDialogEvents, or FindConnectionPoint
            // looks up a different event interface.
            Guid eventsGuid = new Guid("{8F9A4906-0B82-4B19-AA44-18B061B634B6}");
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out m_ConnectionPoint);
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Every call makes a new sink, even for a handler already added. Adding h twice gives two
        /// sinks with two cookies, so one Apply in the dialog calls h twice.
        /// </summary>
        public void add_OnApply(ColorDialogEvents_OnApplyEventHandler handler)
        {
            // Add and remove lock the same object, so the list and connection point never change
            // under a concurrent caller.
            lock(this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }

                ColorDialogEvents_SinkHelper sinkHelper = new ColorDialogEvents_SinkHelper();
                // Advise runs before the delegate is set, so an OnApply arriving in between
                // reaches a sink whose delegate is still null and is dropped by the null check in
                // OnApply.
                m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                sinkHelper.m_OnApplyDelegate = handler;
                // The sink joins the list only after Advise returns, so if Advise throws, the list
                // holds no sink without a cookie.
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }

        /// <summary>
        /// Delegate Equals compares target and method, so a new delegate built over the same method
        /// and object matches the one that was added.
        /// </summary>
        public void remove_OnApply(ColorDialogEvents_OnApplyEventHandler handler)
        {
            lock(this)
            {
                // The list is null before the first add and after the last remove, so removing
                // then does nothing.
                if (m_aEventSinkHelpers == null)
                    return;

                int count = m_aEventSinkHelpers.Count;
                for (int index = 0; index < count; ++index)
                {
                    ColorDialogEvents_SinkHelper sinkHelper = (ColorDialogEvents_SinkHelper)m_aEventSinkHelpers[index];
                    // Only the first sink holding an equal delegate is removed. A handler added
                    // twice needs two removes, and a handler never added is ignored.
                    if ((sinkHelper.m_OnApplyDelegate != null) && (sinkHelper.m_OnApplyDelegate.Equals(handler)))
                    {
                        // Example: with sinks [h1, h2], removing h2 reads count 2, matches at
                        // index 1, removes it and unadvises it, and keeps the provider connected
                        // because count is not 1.
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        // count was read before RemoveAt, so 1 means the last sink just went.
                        // Clearing both fields makes the next add_OnApply call Init again for a
                        // fresh connection point and list.
                        if (count==1)
                        {
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        // Leaving right away is required, because after RemoveAt both count and
                        // the later indices are stale.
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// The cast fails at once if the object does not offer a connection point container.
        /// Nothing else happens until the first handler is added.
        /// </summary>
        public ColorDialogEvents_EventProvider(object connectionPointContainer)
        {
            m_ConnectionPointContainer= (UCOMIConnectionPointContainer)connectionPointContainer;
        }

        /// <summary>
        /// Runs this object's Finalize directly, then tells the GC to skip it, so that cleanup does
        /// not run a second time when the object is collected.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
