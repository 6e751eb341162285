#pragma warning disable 0618

namespace ColorDialogExample
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using AxColorDialogLibrary;
    using ColorDialogLibrary;

    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The host's part, which COM and AxHost do on Windows and Mono lacks:
            // the stand-in control from stubs/ is what a program gets from `new ColorDialog()`,
            Stubs.ColorDialogControl control = new Stubs.ColorDialogControl();
            // AttachInterfaces sets the wrapper's ocx from GetOcx(),
            AxColorDialog ax = new AxColorDialog();
            typeof(AxColorDialog).GetField("ocx", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ax, control);
            // CreateSink advises the multicaster on the control's ColorDialogEvents connection point,
            Guid iid = typeof(ColorDialogEvents).GUID;
            UCOMIConnectionPoint point;
            ((UCOMIConnectionPointContainer)control).FindConnectionPoint(ref iid, out point);
            int cookie;
            point.Advise(new AxColorDialogEventMulticaster(ax), out cookie);
            // and the runtime joins ColorDialogEvents_Event through the provider its attribute names.
            Type providerType = typeof(ColorDialogEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
            IDisposable provider = (IDisposable)Activator.CreateInstance(providerType, control);

            ((ColorDialogEvents_Event)provider).OnApply += () => Console.WriteLine("ColorDialogEvents.OnApply: ARGB 0x{0:X8}", control.ARGBColor);

            ax.Title = args.Length > 0 ? args[0] : "Pick a colour";
            ax.ApplyButtonVisible = true;
            ax.ActivePage = ColorDialogPages.cdpRGB3DAdditive;
            ax.ARGBColor = unchecked((int)0xFF3366CC);
            ax.OnApply += (sender, e) => Console.WriteLine("AxColorDialog.OnApply from {0}: ARGB 0x{1:X8}", sender.GetType().Name, ax.ARGBColor);

            if (ax.Execute())
            {
                Console.WriteLine("Chosen colour: ARGB 0x{0:X8}, RGB 0x{1:X6}", ax.ARGBColor, ax.RGBColor);
            }
            else
            {
                Console.WriteLine("No colour was chosen.");
            }
            provider.Dispose();
        }
    }
}
