/*
 * Demo that binds a BindableBase model to a WinForms label, fed by two background threads through
 * the static WaitToReceiveQueue under the id "sensor". The producer enqueues a rising count every
 * second, starting after the value saved at the last exit. The consumer blocks on the queue and
 * sets the model. Closing the form writes the current reading back to the Example settings.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CyteVik.ControlsBinding;
using CyteVik.CustomQueue;
using CyteVik.FileOperation;

namespace CyteVik.Example
{
    /// <summary>
    /// 计数模型: 工作线程经队列送来的读数
    /// </summary>
    public class CounterModel : BindableBase
    {
        private int reading;
        public int Reading { get => reading; set => SetProperty(ref reading, value); }
    }

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var model = new CounterModel();
            // 上次退出时保存的读数
            int.TryParse(CfgOperation.ReadSetting("Example", "LastReading"), out int start);

            var label = new Label { Dock = DockStyle.Fill, Font = new System.Drawing.Font("Arial", 24) };
            var binding = label.DataBindings.Add("Text", model, nameof(CounterModel.Reading));
            // Mono's Binding does not listen to INotifyPropertyChanged: read the value again when it is raised (on the form's thread)
            model.PropertyChanged += (s, e) => binding.ReadValue();
            var form = new Form { Text = "CyteVik example", Width = 320, Height = 160 };
            form.Controls.Add(label);
            // The value saved is the reading shown when the form starts to close.
            form.FormClosing += (s, e) => CfgOperation.WriteSetting("Example", "LastReading", model.Reading.ToString());

            // 生产者: 每秒向队列写入一个读数
            new Thread(() =>
            {
                // The loop has no exit; IsBackground lets the process end once Application.Run
                // returns.
                for (int i = start + 1; ; i++)
                {
                    WaitToReceiveQueue.Enqueue("sensor", i);
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true }.Start();
            // 消费者: 阻塞等待队列数据并更新模型
            new Thread(() =>
            {
                while (true)
                {
                    WaitToReceiveQueue.WaitOneDequeue("sensor");
                    // The pattern match skips null wake-ups and any item that is not an int.
                    if (WaitToReceiveQueue.Dequeue("sensor") is int value)
                        model.Reading = value;
                }
            }) { IsBackground = true }.Start();

            Application.Run(form);
        }
    }
}
