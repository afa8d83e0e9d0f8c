/*
 * Sends manual real-time commands to the flight currently held in
 * GlobalProjectConfig.SelectedFlight. Each handler turns its command parameter into arguments and
 * a log text, then passes a method name to AsyncCommand. AsyncCommand calls that method on the
 * flight by reflection with true added as the last argument, awaits its Task<int> result and maps
 * the number to a status word. The call text and then the result text go to the static
 * RunLogOutput event, so subscribers see them as one line. Handlers return before the command
 * finishes because AsyncCommand is async void.
 */
using ZenbeDex.Models;
using CyteVik.LogUtil;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenbeDex.ViewModels
{
    /// <summary>
    /// 实时控制视图模型类
    /// </summary>
    public class RealTimeViewModel : ViewModelBase
    {
        /// <summary>
        /// 运行日志输出事件
        /// </summary>
        public static event EventHandler<string> RunLogOutput;

        /// <summary>
        /// 解锁命令
        /// </summary>
        public ICommand ArmFlightCommand => new AnotherCommandImplementation(Arm);
        /// <summary>
        /// 加锁命令
        /// </summary>
        public ICommand DisarmFlightCommand => new AnotherCommandImplementation(Disarm);
        /// <summary>
        /// 起飞命令
        /// </summary>
        public ICommand TakeoffFlightCommand => new AnotherCommandImplementation(Takeoff);
        /// <summary>
        /// 降落命令
        /// </summary>
        public ICommand LandFlightCommand => new AnotherCommandImplementation(Land);
        /// <summary>
        /// 强力降落命令
        /// </summary>
        public ICommand ForceDisarmCommand => new AnotherCommandImplementation(ForceDisarm);
        /// <summary>
        /// 旋转机头命令
        /// </summary>
        public ICommand RotateYawCommand => new AnotherCommandImplementation(RotateYaw);
        /// <summary>
        /// 前命令
        /// </summary>
        public ICommand FrontCommand => new AnotherCommandImplementation(Front);
        /// <summary>
        /// 后命令
        /// </summary>
        public ICommand BackCommand => new AnotherCommandImplementation(Back);
        /// <summary>
        /// 左命令
        /// </summary>
        public ICommand LeftCommand => new AnotherCommandImplementation(Left);
        /// <summary>
        /// 右命令
        /// </summary>
        public ICommand RightCommand => new AnotherCommandImplementation(Right);
        /// <summary>
        /// 到达高度命令
        /// </summary>
        public ICommand ArriveAltCommand => new AnotherCommandImplementation(ArriveAlt);
        /// <summary>
        /// 拍摄命令
        /// </summary>
        public ICommand TakePhotoCommand => new AnotherCommandImplementation(TakePhoto);
        /// <summary>
        /// 标志开启命令
        /// </summary>
        public ICommand MarkerOnCommand => new AnotherCommandImplementation(MarkerOn);
        /// <summary>
        /// 标志关闭命令
        /// </summary>
        public ICommand MarkerOffCommand => new AnotherCommandImplementation(MarkerOff);
        /// <summary>
        /// 设置水平速度命令
        /// </summary>
        public ICommand SetHvelCommand => new AnotherCommandImplementation(SetHvel);
        /// <summary>
        /// 设置垂直速度命令
        /// </summary>
        public ICommand SetVvelCommand => new AnotherCommandImplementation(SetVvel);
        /// <summary>
        /// 设置角速度命令
        /// </summary>
        public ICommand SetAvelCommand => new AnotherCommandImplementation(SetAvel);

        /// <summary>
        /// 是否容许等待运行日志
        /// </summary>
        private bool _waitRunLog = true;

        /// <summary>
        /// The flight's runtime type must have a public method named methodname that returns
        /// Task&lt;int&gt; and takes the given parameters plus a trailing bool. A missing or
        /// ambiguous method, a wrong argument type or a different return type throws, and the catch
        /// only logs the exception.
        /// </summary>
        private async void AsyncCommand(string methodname, object[] parameters, string parameterslog, bool printrunlog = true)
        {
            try
            {
                if (GlobalProjectConfig.SelectedFlight == null)
                {
                    // The message goes to the "RootDialog" host and nothing is logged or sent.
                    await ShowMessage("请先选中一架飞行器!", "提示", IconTypes.Information, false, "RootDialog");
                    return;
                }
                // When writing is not allowed or a mission is executing, the command is dropped
                // silently, with no message and no log.
                if (!Gtrms_Interaction.CanWrite() || GlobalProjectConfig.MissionState == MissionState.Executing)
                {
                    return;
                }
                // The selected flight is handed to Gtrms_Interaction before every command, not
                // just the first.
                Gtrms_Interaction.AddFlight(GlobalProjectConfig.SelectedFlight);

                string logStr = "";
                // For example, Move_dir with { "front", 50 } and log text "\"front\", 50" gives
                // move_dir(CodeName, "front", 50), and the invoked arguments become { "front", 50,
                // true }.
                if (parameters != null)
                {
                    logStr = methodname.ToLower() + "(" + GlobalProjectConfig.SelectedFlight.CodeName + ", " + parameterslog + ")";

                    parameters = parameters.Concat(new object[] { true }).ToArray();
                }
                else
                {
                    logStr = methodname.ToLower() + "(" + GlobalProjectConfig.SelectedFlight.CodeName + ")";

                    // Commands with no parameters still get the trailing true as their only
                    // argument.
                    parameters = new object[] { true };
                }

                LogHelper.LogInfo($"(TestMode) {logStr}");
                if (printrunlog && RunLogOutput != null)
                {
                    // The timestamp is hours:minutes:seconds:milliseconds with no newline, and the
                    // result text sent below finishes the line with "\n".
                    RunLogOutput(null, DateTime.Now.ToString("HH:mm:ss:fff") + " " + logStr);
                }

                // Invoke runs the method synchronously up to its first await, and the returned
                // task is then awaited, so the result arrives later on this handler's context.
                int result = await (Task<int>)GlobalProjectConfig.SelectedFlight.GetType().GetMethod(methodname).Invoke(GlobalProjectConfig.SelectedFlight, parameters);

                string resultStr = string.Empty;
                // Positive results are shown as the value for the three read methods (result 120
                // gives " -> 120"), as success for names containing "detect", and as done
                // otherwise. Results from 0 down to -2 mean failure, and -3 means no response.
                if (result > 0)
                {
                    if (methodname == "Tof_ranging" || methodname == "Read_alt" || methodname == "Read_qr")
                    {
                        resultStr = string.Format(" -> {0}", result);
                    }
                    else if (methodname.ToLower().Contains("detect"))
                    {
                        resultStr = " -> 成功";
                    }
                    else
                    {
                        resultStr = " -> 完成";
                    }
                }
                else if (result <= 0 && result >= -2)
                {
                    resultStr = " -> 失败";
                }
                else if (result == -3)
                {
                    resultStr = " -> 无回应";
                }
                else
                {
                    // Results below -3 return here, so the call line already sent to RunLogOutput
                    // gets no result and no newline.
                    return;
                }
                if (printrunlog && RunLogOutput != null)
                {
                    RunLogOutput(null, resultStr + "\n");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// 解锁事件
        /// </summary>
        public void Arm(object obj)
        {
            // nameof yields only the member name, "Arm", which AsyncCommand then finds by
            // reflection.
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Arm), null, "");
        }

        /// <summary>
        /// 加锁事件
        /// </summary>
        public void Disarm(object obj)
        {
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Disarm), null, "");
        }

        /// <summary>
        /// 起飞事件
        /// </summary>
        public void Takeoff(object obj)
        {
            // Text that is not a number leaves h at 0, and the command is still sent with 0.
            int.TryParse(obj.ToString(), out int h);
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Take_off), new object[] { h }, string.Format("{0}", h));
        }

        /// <summary>
        /// 降落事件
        /// </summary>
        public void Land(object obj)
        {
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Land), null, "");
        }

        /// <summary>
        /// 强力加锁事件
        /// </summary>
        public void ForceDisarm(object obj)
        {
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Force_disarm), null, "");
        }

        /// <summary>
        /// 旋转机头事件
        /// </summary>
        private void RotateYaw(object obj)
        {
            int.TryParse(obj.ToString(), out int yaw);
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Yawed_base_nose), new object[] { yaw }, string.Format("{0}", yaw));
        }

        /// <summary>
        /// 前事件
        /// </summary>
        private void Front(object obj)
        {
            int.TryParse(obj.ToString(), out int dis);
            // Front, Back, Left and Right differ only in the direction string passed first to
            // Move_dir; a distance that is not a number becomes 0.
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Move_dir), new object[] { "front", dis }, string.Format("\"front\", {0}", dis));
        }

        /// <summary>
        /// 后事件
        /// </summary>
        private void Back(object obj)
        {
            int.TryParse(obj.ToString(), out int dis);
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Move_dir), new object[] { "back", dis }, string.Format("\"back\", {0}", dis));
        }

        /// <summary>
        /// 左事件
        /// </summary>
        private void Left(object obj)
        {
            int.TryParse(obj.ToString(), out int dis);
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Move_dir), new object[] { "left", dis }, string.Format("\"left\", {0}", dis));
        }

        /// <summary>
        /// 右事件
        /// </summary>
        private void Right(object obj)
        {
            int.TryParse(obj.ToString(), out int dis);
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Move_dir), new object[] { "right", dis }, string.Format("\"right\", {0}", dis));
        }

        /// <summary>
        /// 到达高度事件
        /// </summary>
        private void ArriveAlt(object obj)
        {
            int.TryParse(obj.ToString(), out int h);
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Arrive_alt), new object[] { h }, string.Format("{0}", h));
        }

        /// <summary>
        /// 拍摄事件
        /// </summary>
        private void TakePhoto(object obj)
        {
            string dir = "front";
            // The parameter must be a boxed bool. True photographs "below", false "front", and the
            // photo name is always "photo1".
            if ((bool)obj == true)
            {
                dir = "below";
            }
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Take_photo), new object[] { dir, "photo1" }, "\"" + dir + "\", photo1");
        }

        /// <summary>
        /// 标志开启事件
        /// </summary>
        private void MarkerOn(object obj)
        {
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.MarkerOn), null, "");
        }

        /// <summary>
        /// 标志关闭事件
        /// </summary>
        private void MarkerOff(object obj)
        {
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.MarkerOff), null, "");
        }

        /// <summary>
        /// 设置水平速度事件
        /// </summary>
        public async void SetHvel(object obj)
        {
            var param = obj as object[];
            // The parameter is expected as an object array of speed then factor; a missing or
            // non-numeric entry becomes 0.
            int.TryParse(param?[0]?.ToString(), out int v);

            int.TryParse(param?[1]?.ToString(), out int l);
            // Only the factor is checked, inclusive 80 to 120, so a missing factor (0) is
            // rejected. This check runs before AsyncCommand's selected-flight check, and the speed
            // is sent unchecked.
            if (l < 80 || l > 120)
            {
                await ShowMessage("系数需大于等于80，小于等于120", "提示", IconTypes.Information, false, "RootDialog");
                return;
            }

            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Set_h_vel), new object[] { v, l }, string.Format("{0}, {1}", v, l));
        }

        /// <summary>
        /// 设置垂直速度事件
        /// </summary>
        public void SetVvel(object obj)
        {
            // As with the other single-value handlers, non-numeric input sends 0.
            int.TryParse(obj.ToString(), out int v);
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Set_v_vel), new object[] { v }, string.Format("{0}", v));
        }

        /// <summary>
        /// 设置角速度事件
        /// </summary>
        public void SetAvel(object obj)
        {
            int.TryParse(obj.ToString(), out int v);
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Set_angular_vel), new object[] { v }, string.Format("{0}", v));
        }

        /// <summary>
        /// 执行指令事件
        /// </summary>
        public void Clamp(object sender, KeyEventArgs e)
        {
            // The key in e is never checked, so every key event routed here sends Clamp with the
            // box's current text. A sender that is not a TextBox makes tbox null and throws, and
            // non-numeric text sends 0.
            TextBox tbox = sender as TextBox;
            int.TryParse(tbox.Text, out int b);
            AsyncCommand(nameof(GlobalProjectConfig.SelectedFlight.Clamp), new object[] { b }, string.Format("{0}", b));
        }
    }
}
