/*
 * Tests CfgOperation, which keeps key/value settings per config name, and BindableBase, the base
 * class for change-notifying models. Each settings test uses a fresh GUID-based name, so it starts
 * with no file and deletes the file at the end. The binding tests expect PropertyChanged to be
 * raised only while a form is open, and on that form's thread. They also check the
 * Description-based name list and the Load copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CyteVik.ControlsBinding;
using CyteVik.FileOperation;
using Xunit;

namespace CyteVik.Tests
{
    public class CfgOperationTests
    {
        /// <summary>
        /// Builds the path the settings are expected to be stored at, so the test can delete the
        /// file it created.
        /// </summary>
        private static string FileOf(string name) => AppDomain.CurrentDomain.BaseDirectory + "config\\" + name + ".config";

        [Fact]
        public void WritesAndReadsOneAndManySettings()
        {
            var name = "cfg" + Guid.NewGuid().ToString("N");
            // A setting that was never written reads back as an empty string, not null.
            Assert.Equal("", CfgOperation.ReadSetting(name, "Theme"));
            Assert.True(CfgOperation.WriteSetting(name, "Theme", "DarkTheme"));
            Assert.True(CfgOperation.WriteSetting(name, "Theme", "LightTheme"));
            // WriteSettings overwrites Theme and adds Lang. ReadSettings then returns exactly
            // these two keys, with no second Theme entry.
            Assert.True(CfgOperation.WriteSettings(name, new Dictionary<string, string> { { "Theme", "DarkTheme" }, { "Lang", "zh" } }));
            Assert.Equal("DarkTheme", CfgOperation.ReadSetting(name, "Theme"));
            var all = CfgOperation.ReadSettings(name);
            Assert.Equal(2, all.Count);
            Assert.Equal("zh", all["Lang"]);
            File.Delete(FileOf(name));
        }

        [Fact]
        public void DeviceIdListRefusesDuplicate()
        {
            var name = "dev" + Guid.NewGuid().ToString("N");
            CfgOperation.WriteSetting(name, "DevicesIDList", "");
            // After an empty DevicesIDList is written, GetDevicesIDList returns null rather than
            // an empty list.
            Assert.Null(CfgOperation.GetDevicesIDList(name));
            Assert.True(CfgOperation.AddDevicesID(name, "A1"));
            Assert.True(CfgOperation.AddDevicesID(name, "B2"));
            Assert.Equal(new List<string> { "A1", "B2" }, CfgOperation.GetDevicesIDList(name));
            // A repeated id is refused by throwing a plain Exception carrying the message checked
            // below, not by returning false.
            var ex = Assert.Throws<Exception>(() => CfgOperation.AddDevicesID(name, "A1"));
            Assert.Equal("该硬件ID已存在", ex.Message);
            File.Delete(FileOf(name));
        }
    }

    public class BindingTests
    {
        public class Model : BindableBase
        {
            private int count;
            /// <summary>
            /// GetDescription reports this Description text as the first item of the tuple. Label
            /// has no Description, so its name appears in both places.
            /// </summary>
            [Description("计数")]
            public int Count { get => count; set => SetProperty(ref count, value); }
            private string label;
            public string Label { get => label; set => SetProperty(ref label, value); }
        }

        public class OtherModel : BindableBase { }

        [Fact]
        public void SetPropertyRaisesOnFormThreadOnlyWhileAFormIsOpen()
        {
            var model = new Model();
            int raisedOn = -1;
            model.PropertyChanged += (s, e) => raisedOn = Thread.CurrentThread.ManagedThreadId;
            model.Count = 1;
            // No form is open yet, so the handler is not called and raisedOn keeps -1, while the
            // new value is still stored.
            Assert.Equal(-1, raisedOn);
            Assert.Equal(1, model.Count);

            int formThread = 0;
            Form form = null;
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                formThread = Thread.CurrentThread.ManagedThreadId;
                form = new Form();
                form.Shown += (s, e) => ready.Set();
                // Application.Run needs an STA thread and keeps the form's message loop alive
                // until the form closes.
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Waiting for Shown makes sure the form exists and is on screen before the next set.
            Assert.True(ready.Wait(10000));
            model.Count = 2;
            // The value was set on the test thread, yet the handler is expected to run on the
            // form's thread.
            Assert.Equal(formThread, raisedOn);
            // Close must run on the form's own thread, hence Invoke. Ending the loop lets the UI
            // thread finish, so Join succeeds.
            form.Invoke(new Action(form.Close));
            Assert.True(ui.Join(10000));
        }

        [Fact]
        public void DescriptionAndLoad()
        {
            var description = new Model().GetDescription();
            Assert.Contains(Tuple.Create("计数", "Count"), description);
            Assert.Contains(Tuple.Create("Label", "Label"), description);

            var target = new Model();
            target.Load(new Model { Count = 5, Label = "x" });
            Assert.Equal(5, target.Count);
            Assert.Equal("x", target.Label);
            // Loading from a different BindableBase type throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => target.Load(new OtherModel()));
        }
    }
}
