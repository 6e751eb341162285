#pragma warning disable 0618

namespace ColorDialogLibrary.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using AxColorDialogLibrary;
    using Xunit;

    public class ColorDialogTests
    {
        /// <summary>
        /// Attach and the tests share this field, so a test can read back what the wrapper wrote to
        /// the control.
        /// </summary>
        private readonly Stubs.ColorDialogControl control = new Stubs.ColorDialogControl();

        /// <summary>
        /// The host's part, as the example does it: ocx set where AttachInterfaces would set it, and
        /// the multicaster advised on the control where CreateSink would advise it.
        /// </summary>
        private AxColorDialog Attach()
        {
            AxColorDialog ax = new AxColorDialog();
            // Without this the wrapper has no control and its members throw, as
            // WrapperWithNoControlRefusesEveryMember checks.
            typeof(AxColorDialog).GetField("ocx", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ax, control);
            Guid iid = typeof(ColorDialogEvents).GUID;
            UCOMIConnectionPoint point;
            ((UCOMIConnectionPointContainer)control).FindConnectionPoint(ref iid, out point);
            int cookie;
            // The cookie is thrown away, so the multicaster stays advised for the life of the
            // control; handlers are then added and removed on the wrapper itself.
            point.Advise(new AxColorDialogEventMulticaster(ax), out cookie);
            return ax;
        }

        /// <summary>
        /// Runs execute while a timer presses the modal dialog's buttons in turn. A button that is
        /// not there, or a click that throws, closes the dialog and fails the test.
        /// </summary>
        private static bool Press(Func<bool> execute, params string[] buttons)
        {
            // Only the first failure is kept. It is set in the tick handler and checked after
            // execute returns, so an exception is reported on the test thread instead of being
            // lost in the message loop.
            string failure = null;
            int next = 0;
            // A Windows Forms timer ticks on the UI thread through the message loop that
            // ShowDialog runs, so its handler can reach the dialog while execute is still blocked.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    // Ticks that find no modal form, such as those before the dialog opens, do
                    // nothing.
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (form == null)
                        return;
                    // Only visible buttons match, so a hidden Apply button counts as missing. Once
                    // every name has been used, next < buttons.Length fails and any further tick
                    // throws.
                    Button button = form.Controls.OfType<Button>().FirstOrDefault(b => next < buttons.Length && b.Text == buttons[next] && b.Visible);
                    try
                    {
                        if (button == null)
                            throw new InvalidOperationException("No button " + (next < buttons.Length ? buttons[next] : "left to press"));
                        // One button is pressed per tick, so "Apply", "Cancel" takes two ticks:
                        // Apply leaves the dialog open and the next tick finds Cancel.
                        ++next;
                        button.PerformClick();
                    }
                    catch (Exception e)
                    {
                        failure = failure ?? e.ToString();
                        // Closing the modal form makes ShowDialog return Cancel, so execute
                        // returns and the Assert.Null below reports the failure.
                        form.Close();
                    }
                };
                timer.Start();
                bool result = execute();
                Assert.Null(failure);
                return result;
            }
        }

        [Fact]
        public void InteropOnApplyReachesTheHandlersAddedThroughTheProvider()
        {
            // The flag is set on the control directly because this test uses no wrapper; without
            // it Press finds no visible Apply button.
            control.ApplyButtonVisible = true;
            Type providerType = typeof(ColorDialogEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
            IDisposable provider = (IDisposable)Activator.CreateInstance(providerType, control);
            ColorDialogEvents_Event events = (ColorDialogEvents_Event)provider;
            List<string> calls = new List<string>();
            ColorDialogEvents_OnApplyEventHandler first = () => calls.Add("first");
            ColorDialogEvents_OnApplyEventHandler second = () => calls.Add("second");
            // Each round clicks Apply once, which calls every advised sink, then Cancel. The calls
            // are sorted so the checks do not depend on the order in which sinks are raised.
            Func<string> apply = () =>
            {
                calls.Clear();
                Press(control.Execute, "Apply", "Cancel");
                return string.Join(",", calls.OrderBy(c => c));
            };

            events.OnApply += first;
            events.OnApply += second;
            Assert.Equal("first,second", apply());
            events.OnApply -= first;
            Assert.Equal("second", apply());
            // Removing a delegate that was never added leaves the handlers as they were.
            events.OnApply -= () => calls.Add("never added");
            Assert.Equal("second", apply());
            // Adding first twice and removing it once leaves one first, so each add counts on its
            // own and the result is first,second.
            events.OnApply += first;
            events.OnApply += first;
            events.OnApply -= first;
            Assert.Equal("first,second", apply());
            events.OnApply -= first;
            events.OnApply -= second;
            // With no handlers left, Apply reaches none and calls stays empty.
            Assert.Equal("", apply());
            events.OnApply += second;
            Assert.Equal("second", apply());
            events.OnApply += first;
            // Dispose unadvises the provider's sinks from the control, so first, added just before
            // it, no longer runs.
            provider.Dispose();
            Assert.Equal("", apply());
        }

        [Fact]
        public void WrapperWithNoControlRefusesEveryMember()
        {
            // This wrapper was never attached and has no ocx, so each member throws.
            AxColorDialog ax = new AxColorDialog();
            // Mono's InvalidActiveXStateException.ToString gives the kind and the member's name.
            Action<string, Func<object>> refuses = (expected, use) =>
                Assert.Equal(expected, Assert.Throws<AxHost.InvalidActiveXStateException>(use).ToString());

            // Each check names the kind and the member, so the getter and setter of every property
            // are tested separately; setters go through Func<object> because an assignment
            // expression has a value.
            refuses("PropertyGet:ApplyButtonVisible", () => ax.ApplyButtonVisible);
            refuses("PropertySet:ApplyButtonVisible", () => ax.ApplyButtonVisible = true);
            refuses("PropertyGet:ARGBColor", () => ax.ARGBColor);
            refuses("PropertySet:ARGBColor", () => ax.ARGBColor = 0);
            refuses("PropertyGet:RGBColor", () => ax.RGBColor);
            refuses("PropertySet:RGBColor", () => ax.RGBColor = 0);
            refuses("PropertyGet:ActivePage", () => ax.ActivePage);
            refuses("PropertySet:ActivePage", () => ax.ActivePage = ColorDialogPages.cdpRGB3DAdditive);
            refuses("PropertyGet:PaletteIndex", () => ax.PaletteIndex);
            refuses("PropertySet:PaletteIndex", () => ax.PaletteIndex = 0);
            refuses("PropertyGet:PaletteColorIndex", () => ax.PaletteColorIndex);
            refuses("PropertySet:PaletteColorIndex", () => ax.PaletteColorIndex = 0);
            refuses("PropertyGet:Title", () => ax.Title);
            refuses("PropertySet:Title", () => ax.Title = "Title");
            // Execute is refused as an invoke, not as a property access.
            refuses("Invoke:Execute", () => ax.Execute());
        }

        [Fact]
        public void WrapperPicksAColourThroughTheControl()
        {
            AxColorDialog ax = Attach();
            ax.Title = "Pick";
            ax.ActivePage = ColorDialogPages.cdpPalettes;
            ax.PaletteIndex = 2;
            ax.PaletteColorIndex = 7;
            ax.ApplyButtonVisible = true;
            // A COLORREF of 0x0000FF is red in 0x00BBGGRR, and the stub's setter makes it opaque,
            // giving ARGB 0xFFFF0000.
            ax.RGBColor = 0x0000FF;
            Assert.Equal(unchecked((int)0xFFFF0000), control.ARGBColor);
            // This sets alpha to 0x80, which Execute must keep even though the dialog edits only
            // red, green and blue.
            ax.ARGBColor = unchecked((int)0x80123456);
            Assert.Equal(new object[] { "Pick", ColorDialogPages.cdpPalettes, 2, 7, true },
                new object[] { control.Title, control.ActivePage, control.PaletteIndex, control.PaletteColorIndex, control.ApplyButtonVisible });

            // Pressing OK without changing the channels returns true and writes back the start
            // colour with its alpha, 0x80123456.
            Assert.True(Press(ax.Execute, "OK"));
            Assert.Equal(unchecked((int)0x80123456), ax.ARGBColor);
            // The COLORREF drops alpha and swaps red and blue: 0x80123456 has R 0x12, G 0x34, B
            // 0x56, giving 0x563412.
            Assert.Equal(0x563412, ax.RGBColor);
        }

        [Fact]
        public void WrapperRaisesOnApplyWithItselfAsSender()
        {
            // Attach advises the multicaster, which forwards the control's OnApply to the handlers
            // added on the wrapper.
            AxColorDialog ax = Attach();
            ax.ApplyButtonVisible = true;
            List<object> first = new List<object>();
            List<object> second = new List<object>();
            EventHandler firstHandler = (sender, e) => first.Add(sender);
            EventHandler secondHandler = (sender, e) => second.Add(sender);
            ax.OnApply += firstHandler;
            ax.OnApply += secondHandler;

            Press(ax.Execute, "Apply", "Cancel");
            // Each handler receives the wrapper itself as sender, not the control or the
            // multicaster.
            Assert.Same(ax, Assert.Single(first));
            Assert.Same(ax, Assert.Single(second));
            ax.OnApply -= secondHandler;
            Press(ax.Execute, "Apply", "Cancel");
            Assert.Equal(2, first.Count);
            Assert.Single(second);
            // With both handlers removed, an Apply reaches neither, so first stays at two.
            ax.OnApply -= firstHandler;
            Press(ax.Execute, "Apply", "Cancel");
            Assert.Equal(2, first.Count);
        }
    }
}
