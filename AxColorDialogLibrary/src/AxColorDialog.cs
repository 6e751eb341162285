/*
 * Wraps a COM color-dialog ActiveX control as a Windows Forms AxHost, so managed code can set its
 * properties, show it with Execute and receive its apply notification as a .NET event. AxHost
 * calls AttachInterfaces to cast the created control to IColorDialog and store it in the ocx
 * field. Every property and Execute forwards to that field and throws InvalidActiveXStateException
 * while it is null. CreateSink registers an AxColorDialogEventMulticaster with the control's
 * ColorDialogEvents connection point. When the control calls OnApply there, the multicaster calls
 * back into its parent, which invokes the handlers stored by the OnApply event.
 */
namespace AxColorDialogLibrary
{

    /// <summary>
    /// The attribute and the base constructor carry the same class id, and AxHost uses the
    /// constructor's string to create the control instance.
    /// </summary>
    [System.ComponentModel.DesignTimeVisibleAttribute(true), System.Windows.Forms.AxHost.ClsidAttribute("{06666549-69a7-447f-b7ba-ff40fd6d4ec0}")]
    public class AxColorDialog : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Typed COM interface to the hosted control, which stays null until AttachInterfaces
        /// succeeds; every member checks it before forwarding.
        /// </summary>
        private ColorDialogLibrary.IColorDialog ocx;

        /// <summary>
        /// Sink object handed to the connection point, held in a field so it stays referenced while
        /// the connection exists.
        /// </summary>
        private AxColorDialogEventMulticaster eventMulticaster;

        /// <summary>
        /// Connection handle created in CreateSink, which DetachSink uses to disconnect; it stays
        /// null if the connection in CreateSink failed.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Delegate chain backing the OnApply event, null when no handler is subscribed.
        /// </summary>
        private System.EventHandler onApplyHandlers;

        public AxColorDialog() : base("06666549-69a7-447f-b7ba-ff40fd6d4ec0")
        {
        }

        /// <summary>
        /// Hidden serialization keeps the designer from writing this value into generated code,
        /// because it lives in the COM control and can only be read once the control exists. DispId
        /// 201 is the member's dispatch id on the control interface.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(201)]
        public virtual bool ApplyButtonVisible
        {
            get
            {
                // Before the control is created, or if attaching its interface failed, access
                // raises InvalidActiveXStateException naming the property and whether it was a get
                // or a set; the same guard repeats in every member below.
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyButtonVisible", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ApplyButtonVisible;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyButtonVisible", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.ApplyButtonVisible = value;
            }
        }

        /// <summary>
        /// ARGBColor and RGBColor are both passed through as raw int values, and this wrapper does
        /// no conversion between them, so the control alone keeps them consistent.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(202)]
        public virtual int ARGBColor
        {
            get
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ARGBColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ARGBColor;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ARGBColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.ARGBColor = value;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(205)]
        public virtual int RGBColor
        {
            get
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RGBColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.RGBColor;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RGBColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.RGBColor = value;
            }
        }

        /// <summary>
        /// Uses the library's ColorDialogPages enum directly, so the value passes to the control
        /// without translation.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(206)]
        public virtual ColorDialogLibrary.ColorDialogPages ActivePage
        {
            get
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ActivePage", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ActivePage;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ActivePage", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.ActivePage = value;
            }
        }

        /// <summary>
        /// This wrapper does no range checking on PaletteIndex or PaletteColorIndex, so
        /// out-of-range values go straight to the control.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(207)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual int PaletteIndex
        {
            get
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("PaletteIndex", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.PaletteIndex;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("PaletteIndex", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.PaletteIndex = value;
            }
        }

        [System.Runtime.InteropServices.DispIdAttribute(208)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual int PaletteColorIndex
        {
            get
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("PaletteColorIndex", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.PaletteColorIndex;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("PaletteColorIndex", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.PaletteColorIndex = value;
            }
        }

        /// <summary>
        /// The string is marshaled to the control on set and read back from it on get, with nothing
        /// cached here.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(209)]
        public virtual string Title
        {
            get
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Title", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Title;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Title", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Title = value;
            }
        }

        public event System.EventHandler OnApply
        {
            // Synchronized locks the instance around add and remove, so concurrent subscribe and
            // unsubscribe calls do not lose handlers from the combined delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                onApplyHandlers += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                onApplyHandlers -= value;
            }
        }

        /// <summary>
        /// Returns the control's bool result unchanged; MethodInvoke marks the failure kind when
        /// the control is absent.
        /// </summary>
        public virtual bool Execute()
        {
            if (ocx == null)
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Execute", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.Execute();
        }

        /// <summary>
        /// AxHost calls this to hook up events, and it reads ocx, so it depends on AttachInterfaces
        /// having set it. Any failure, including a null ocx, is swallowed, which leaves cookie null
        /// and OnApply never raised.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                eventMulticaster = new AxColorDialogEventMulticaster(this);
                cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(ColorDialogLibrary.ColorDialogEvents));
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// AxHost calls this when releasing the control. If no connection was made, cookie is null,
        /// and the resulting exception is swallowed along with any other failure.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                cookie.Disconnect();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// AxHost calls this once the control instance exists. A failed cast leaves ocx null, so
        /// every property and Execute will later throw InvalidActiveXStateException.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                ocx = (ColorDialogLibrary.IColorDialog)GetOcx();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Entry point for the multicaster, which invokes all subscribed handlers synchronously and
        /// does nothing when none are subscribed.
        /// </summary>
        internal void RaiseOnOnApply(object sender, System.EventArgs e)
        {
            if (onApplyHandlers != null)
            {
                onApplyHandlers(sender, e);
            }
        }
    }

    /// <summary>
    /// Implements the control's event interface, and COM calls its methods through the connection
    /// point set up in CreateSink.
    /// </summary>
    public class AxColorDialogEventMulticaster : ColorDialogLibrary.ColorDialogEvents
    {
        private AxColorDialog parent;

        public AxColorDialogEventMulticaster(AxColorDialog parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Turns the argument-less COM callback into a .NET event call, passing the host as sender
        /// and a new empty EventArgs.
        /// </summary>
        public virtual void OnApply()
        {
            parent.RaiseOnOnApply(parent, new System.EventArgs());
        }
    }
}
