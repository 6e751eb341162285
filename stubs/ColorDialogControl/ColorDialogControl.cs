// Stand-in for the ActiveX colour dialog control (CLSID 06666549-69A7-447F-B7BA-FF40FD6D4EC0),
// a COM server that Mono can neither create nor host. It implements what the libraries call:
// IColorDialog, with a small Windows Forms dialog for Execute, and the ColorDialogEvents
// connection point that OnApply is raised through.

#pragma warning disable 0618

namespace Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using ColorDialogLibrary;

    public class ColorDialogControl : IColorDialog, UCOMIConnectionPointContainer, UCOMIConnectionPoint
    {
        private static readonly Guid EventsIid = typeof(ColorDialogEvents).GUID;

        private readonly Dictionary<int, ColorDialogEvents> sinks = new Dictionary<int, ColorDialogEvents>();
        private int lastCookie;

        public string Title { get; set; }
        public bool ApplyButtonVisible { get; set; }
        public ColorDialogPages ActivePage { get; set; }
        public int PaletteIndex { get; set; }
        public int PaletteColorIndex { get; set; }

        /// <summary>The colour as 0xAARRGGBB.</summary>
        public int ARGBColor { get; set; }

        /// <summary>The same colour as a Win32 COLORREF, 0x00BBGGRR; setting it makes the colour opaque.</summary>
        public int RGBColor
        {
            get { return ColorTranslator.ToWin32(Color.FromArgb(ARGBColor)); }
            set { ARGBColor = ColorTranslator.FromWin32(value).ToArgb(); }
        }

        public bool Execute()
        {
            using (Form form = new Form())
            {
                form.Text = Title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.ClientSize = new Size(330, 110);
                Color start = Color.FromArgb(ARGBColor);
                Panel swatch = new Panel { Bounds = new Rectangle(10, 10, 60, 60), BackColor = Color.FromArgb(start.R, start.G, start.B) };
                form.Controls.Add(swatch);
                NumericUpDown[] channels = new NumericUpDown[3];
                int[] values = { start.R, start.G, start.B };
                string[] names = { "Red", "Green", "Blue" };
                for (int i = 0; i < 3; ++i)
                {
                    form.Controls.Add(new Label { Text = names[i], Bounds = new Rectangle(80 + 80 * i, 10, 70, 20) });
                    channels[i] = new NumericUpDown { Name = names[i], Maximum = 255, Value = values[i], Bounds = new Rectangle(80 + 80 * i, 32, 70, 20) };
                    channels[i].ValueChanged += delegate { swatch.BackColor = Color.FromArgb((int)channels[0].Value, (int)channels[1].Value, (int)channels[2].Value); };
                    form.Controls.Add(channels[i]);
                }
                Func<int> chosen = () => Color.FromArgb(start.A, swatch.BackColor).ToArgb();

                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(80, 75, 70, 25) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(160, 75, 70, 25) };
                Button apply = new Button { Text = "Apply", Visible = ApplyButtonVisible, Bounds = new Rectangle(240, 75, 70, 25) };
                apply.Click += delegate
                {
                    ARGBColor = chosen();
                    foreach (ColorDialogEvents sink in new List<ColorDialogEvents>(sinks.Values))
                    {
                        sink.OnApply();
                    }
                };
                form.Controls.AddRange(new Control[] { ok, cancel, apply });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                ARGBColor = chosen();
                return true;
            }
        }

        public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
        {
            if (riid != EventsIid)
            {
                // CONNECT_E_NOCONNECTION, as a control answers for an event interface it does not source.
                throw new COMException("No connection point for " + riid, unchecked((int)0x80040200));
            }
            ppCP = this;
        }

        /// <summary>
        /// In this stub a sink that is not a ColorDialogEvents throws InvalidCastException, whereas
        /// a COM connection point's Advise fails with CONNECT_E_CANNOTCONNECT.
        /// </summary>
        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++lastCookie;
            sinks.Add(pdwCookie, (ColorDialogEvents)pUnkSink);
        }

        /// <summary>
        /// In this stub an unknown cookie is silently ignored, whereas a COM connection point's
        /// Unadvise fails with CONNECT_E_NOCONNECTION.
        /// </summary>
        public void Unadvise(int dwCookie)
        {
            sinks.Remove(dwCookie);
        }

        public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// In this stub this throws, whereas a COM connection point returns the IID of its event
        /// interface.
        /// </summary>
        public void GetConnectionInterface(out Guid pIID)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC)
        {
            throw new NotImplementedException();
        }

        public void EnumConnections(out UCOMIEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }
    }
}
