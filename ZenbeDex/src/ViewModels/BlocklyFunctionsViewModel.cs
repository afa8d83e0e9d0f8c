/*
 * Exposes the functions that Blockly scripts call to drive a project's aircraft, turning most
 * calls into a method invoked by name on the matching flight item and writing a timestamped line
 * to RunLogOutput. ExecuteProject must run first, because it stores the project and a fresh
 * cancellation source in static fields that the instance methods read, and then starts the blocks
 * on the web page. StopProject stops the blocks, cancels an executing mission and cancels the
 * token, so a pending Delay ends early. Each command blocks its thread on the flight's Task, and
 * sensor reads then take their value from the shared Gtrms_Interaction reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using CyteVik.LogUtil;
using ZenbeDex.Models;
using ZenbeDex.Views;

namespace ZenbeDex.ViewModels
{
    public class BlocklyFunctionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Created anew by each ExecuteProject and cancelled by StopProject; Delay waits on its
        /// token.
        /// </summary>
        private static System.Threading.CancellationTokenSource _cancell;

        /// <summary>
        /// Set by ExecuteProject; InvokeCommand, Start, Stop and Flip use it, so calling them
        /// before a project has been executed leaves it null.
        /// </summary>
        private static GlobalProjectConfig Project { get; set; }
        /// <summary>
        /// Receives each run-log line, already timestamped and ending in a newline; the sender is
        /// always null.
        /// </summary>
        public static event EventHandler<string> RunLogOutput;
        /// <summary>
        /// Raised with null sender and arguments at the end of Stop, after the mission is stopped
        /// and the end line is logged.
        /// </summary>
        public static event EventHandler Stoped;

        public static void ExecuteProject(GlobalProjectConfig project)
        {
            Project = project;
            _cancell = new System.Threading.CancellationTokenSource();

            WebPage.ExecuteBlocks(1);
        }

        public static void StopProject()
        {
            WebPage.StopBlocks();
            // The mission is cancelled only while it is executing; the token is cancelled in every
            // case.
            if (GlobalProjectConfig.MissionState == MissionState.Executing)
            {
                Project.MissionCancel();
            }
            _cancell?.Cancel();
        }
        #region Script Execution Interface
        /// <summary>
        /// 显示Message(信息)
        /// </summary>
        /// <param name="msg"></param>
        public async void ShowMessage(string msg)
        {
            // Uses the five-argument overload with the information icon and the "RootDialog" host;
            // being async void, the script caller does not wait for the dialog.
            await ShowMessage(msg, "提示", IconTypes.Information, false, "RootDialog");
        }
        /// <summary>
        /// 调用命令
        /// </summary>
        /// <param name="methodname">方法名</param>
        /// <param name="codename">飞行器名称</param>
        /// <param name="parameters">参数数组</param>
        /// <param name="parameterslog">参数对应的文本描述</param>
        /// <param name="printrunlog">是否打印运行日志</param>
        /// <param name="successKeyword">执行成功打印的文本</param>
        /// <param name="failedKeyword">执行失败打印的文本</param>
        /// <param name="timeoutKeyword">执行超时打印的文本</param>
        /// <returns>命令执行结果</returns>
        private int InvokeCommand(string methodname, string codename, object[] parameters, string parameterslog, bool printrunlog = true, string successKeyword = "完成", string failedKeyword = "失败", string timeoutKeyword = "无回应")
        {
            // Returns the flight method's int result, or 0 when a stop was requested, the code
            // name is empty, or any step throws (an unknown code name gives a null flight and ends
            // here too).
            try
            {
                var logmethod = CombiMethodLog(methodname, codename, parameterslog);
                LogHelper.LogInfo(logmethod);

                // A stop request skips the call and also skips the run log, so nothing is printed
                // for it.
                if (GlobalProjectConfig.MissionState == MissionState.RequestStop) { return 0; }

                // A trailing true is appended to every argument list, so each target method must
                // take one more parameter than the script passes, e.g. Take_off(100) is invoked as
                // Take_off(100, true).
                if (parameters != null)
                    parameters = parameters.Concat(new object[] { true }).ToArray();
                else
                    parameters = new object[] { true };

                int result = 0;
                if (!string.IsNullOrEmpty(codename))
                {
                    var flight = Project.FlightItems.FirstOrDefault(item => item.CodeName == codename);
                    // The method is looked up by name on the flight's runtime type and must return
                    // Task<int>; .Result blocks the script thread until the aircraft answers.
                    result = ((Task<int>)flight.GetType().GetMethod(methodname).Invoke(flight, parameters)).Result;
                }

                // Callers that build their own success text pass printrunlog false and call
                // PrintResultLog themselves.
                if (printrunlog)
                {
                    PrintResultLog(logmethod, result, successKeyword, failedKeyword, timeoutKeyword);
                }
                return result;
            }
            catch (Exception e)
            {
                LogHelper.LogError(e.ToString());
                return 0;
            }
        }

        /// <summary>
        /// 把方法参数组合成日志输出
        /// </summary>
        /// <param name="methodname">方法名</param>
        /// <param name="codename">飞行器名称</param>
        /// <param name="parameterslog">参数对应Log文本</param>
        /// <returns></returns>
        public string CombiMethodLog(string methodname, string codename, string parameterslog)
        {
            // For example ("Take_off", "uav1", "100") gives "take_off(uav1, 100)", and an empty
            // parameter text gives "arm(uav1)".
            string logtext = "";
            if (!string.IsNullOrEmpty(parameterslog))
            {
                logtext = methodname.ToLower() + "(" + codename + ", " + parameterslog + ")";
            }
            else
            {
                logtext = methodname.ToLower() + "(" + codename + ")";
            }
            return logtext;
        }

        public void PrintResultLog(string methodLog, int result, string successKeyword, string failedKeyword, string timeoutKeyword)
        {
            string resulttext = string.Empty;
            // Results fall into three bands: above 0 is success, -2 to 0 is failure, below -2 is
            // timeout; e.g. -3 prints the timeout keyword.
            if (result > 0)
            {
                // A blank success keyword prints the reply's Param1 instead, which is how the
                // sensor reads show the measured value.
                if (string.IsNullOrWhiteSpace(successKeyword))
                {
                    resulttext = string.Format(" -> {0}", Gtrms_Interaction.ReplyPayload.Param1);
                }
                else
                {
                    resulttext = " -> " + successKeyword;
                }
            }
            else if (result <= 0 && result >= -2)
            {
                resulttext = " -> " + failedKeyword;
            }
            else
            {
                resulttext = " -> " + timeoutKeyword;
            }
            if (RunLogOutput != null)
            {
                RunLogOutput(null, DateTime.Now.ToString("HH:mm:ss:fff") + " " + methodLog + resulttext + "\n");
            }
        }

        public void Log(string msg)
        {
            LogHelper.LogInfo(msg);
        }

        public int Start()
        {
            try
            {
                // Always returns 1, even when a step throws; the error only goes to the log.
                WebPage.BeginStoryboard();
                Project.MissionStart();
                // Each flight is registered with Gtrms_Interaction only after MissionStart and
                // this half-second pause.
                Task.Delay(500).Wait();

                foreach (var flight in Project.FlightItems)
                {
                    Gtrms_Interaction.AddFlight(flight);
                }
                Gtrms_Interaction.ChangeWriteStatus(true);

                RunLogOutput?.Invoke(null, DateTime.Now.ToString("HH:mm:ss:fff") + " " + "start()" + " -> " + "完成" + "\n");
                LogHelper.LogInfo("start()");
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }

            return 1;
        }

        public int Stop()
        {
            try
            {
                // Like Start, always returns 1, so the script cannot see a failure here.
                Project.MissionStop();
                WebPage.StopBlocks();
                Gtrms_Interaction.ChangeWriteStatus(true);
                RunLogOutput?.Invoke(null, DateTime.Now.ToString("HH:mm:ss:fff") + " " + "end()" + " -> " + "完成" + "\n");
                LogHelper.LogInfo("end()");

                Stoped?.Invoke(null, null);
                // Runs after Stoped handlers have finished.
                GC.Collect();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }
            return 1;
        }

        public int Delay(int delayTime)
        {
            try
            {
                LogHelper.LogInfo(string.Format("delay({0})", delayTime));
                // Cancelling the token makes Wait throw; the empty catch swallows it, and the
                // finally still logs the delay, with a seconds-only timestamp.
                Task.Delay(delayTime, _cancell.Token).Wait();
            }
            catch (Exception) { }
            finally
            {
                RunLogOutput?.Invoke(null, string.Format("{0} delay({1})\n", DateTime.Now.ToString("HH:mm:ss"), delayTime));
            }
            return 1;
        }

        /// <summary>
        /// These wrappers pass a method name that must match a public method on the flight item,
        /// and a parameter text used only for the log.
        /// </summary>
        public int Arm(string codename)
        {
            return InvokeCommand("Arm", codename, null, "");
        }

        public int Disarm(string codename)
        {
            return InvokeCommand("Disarm", codename, null, "");
        }

        public int Take_off(string codename, int height)
        {
            return InvokeCommand("Take_off", codename, new object[] { height }, string.Format("{0}", height));
        }

        public int Land(string codename)
        {
            return InvokeCommand("Land", codename, null, "");
        }

        public int Force_disarm(string codename)
        {
            return InvokeCommand("Force_disarm", codename, null, "");
        }
        public int Set_h_vel(string codename, int velocity, int scale)
        {
            return InvokeCommand("Set_h_vel", codename, new object[] { velocity, scale }, string.Format("{0}, {1}", velocity, scale));
        }

        public int Set_v_vel(string codename, int velocity)
        {
            return InvokeCommand("Set_v_vel", codename, new object[] { velocity }, string.Format("{0}", velocity));
        }

        public int Set_angular_vel(string codename, int velocity)
        {
            return InvokeCommand("Set_angular_vel", codename, new object[] { velocity }, string.Format("{0}", velocity));
        }

        public int Yawed_base_nose(string codename, int angle)
        {
            return InvokeCommand("Yawed_base_nose", codename, new object[] { angle }, string.Format("{0}", angle));
        }

        public int Move(string codename, int x, int y, int z)
        {
            return InvokeCommand("Move", codename, new object[] { x, y, z }, string.Format("{0}, {1}, {2}", x, y, z));
        }

        public int Move_dir(string codename, string direction, int distance)
        {
            return InvokeCommand("Move_dir", codename, new object[] { direction, distance }, string.Format("\"{0}\", {1}", direction, distance));
        }

        public int Move_cir(string codename, int radius, int angle)
        {
            return InvokeCommand("Move_cir", codename, new object[] { radius, angle }, string.Format("\"{0}\", {1}", radius, angle));
        }

        public int Move_arc(string codename, int radius, int angle)
        {
            return InvokeCommand("Move_arc", codename, new object[] { radius, angle }, string.Format("\"{0}\", {1}", radius, angle));
        }
        /// <summary>
        /// Sends Arrive_alt, waits 80 ms, then runs Detect_qr; only the detection result is
        /// returned, and the first call's result is dropped.
        /// </summary>
        public int Arrive_alt_detect(string codename, int alt, int id, int range)
        {
            InvokeCommand("Arrive_alt", codename, new object[] { alt }, string.Format("{0}, {1}, {2}", alt, id, range));
            Task.Delay(80).Wait();
            return InvokeCommand("Detect_qr", codename, new object[] { id, range }, "");
        }

        public int Take_photo(string codename, string direction, string name)
        {
            return InvokeCommand("Take_photo", codename, new object[] { direction, name }, "\"" + direction + "\", " + name);
        }

        public int Arrive_alt(string codename, int alt)
        {
            return InvokeCommand("Arrive_alt", codename, new object[] { alt }, string.Format("{0}", alt));
        }

        public int Tof_ranging(string codename)
        {
            // The empty success keyword makes the log show the measured distance; any result of 0
            // or below becomes -1 for the script.
            int result = InvokeCommand("Tof_ranging", codename, null, "", true, "", "距离无效");
            if (result <= 0) return -1;

            return Gtrms_Interaction.ReplyPayload.Param1;
        }

        public int Identify_colors_cv(string codename, string direction)
        {
            // Logging is off here so the success text can be the recognised colours from
            // ResultObj.
            int result = InvokeCommand("Identify_colors_cv", codename, new object[] { direction }, "", false);
            string logmethod = CombiMethodLog("Identify_colors_cv", codename, "\"" + direction + "\"");

            // Maps the English colour names to the labels used in the run log; ReplaceMultiple is
            // given ResultObj's text and this map.
            var dic = new Dictionary<string, string> { { "red", "红色" }, { "orange", "橙色" }, { "yellow", "黄色" }, { "green", "绿色" }, { "cyan", "青色" }, { "blue", "蓝色" }, { "magenta", "紫色" } };
            PrintResultLog(logmethod, result, CyteVik.CommonUtil.ReplaceMultiple(Gtrms_Interaction.ResultObj.ToString(), dic), "未识别", "无回应");
            return result;
        }

        public int Identify_color_cv(string codename, string direction, string strcolor)
        {
            // Negative failure and timeout codes become 0 for the script, while the log, printed
            // inside InvokeCommand, still tells them apart.
            return Math.Max(0,InvokeCommand("Identify_color_cv", codename, new object[] { direction, strcolor }, "\"" + direction + "\",\"" + strcolor + "\"", true, "成功", "未识别"));
        }

        public int Read_alt(string codename)
        {
            // Same pattern as Tof_ranging: the log shows Param1 on success and the script gets -1
            // on any non-positive result.
            int result = InvokeCommand("Read_alt", codename, null, "", true , "", "距离无效");
            if (result <= 0) return -1;

            return Gtrms_Interaction.ReplyPayload.Param1;
        }

        public int Read_qr(string codename)
        {
            int result = InvokeCommand("Read_qr", codename, null, "", true, "", "未找到");
            if (result <= 0) return -1;

            return Gtrms_Interaction.ReplyPayload.Param1;
        }

        public int Read_battery(string codename)
        {
            int result = InvokeCommand("Read_battery", codename, null, "", true, "", "失败");
            if (result <= 0) return -1;

            return Gtrms_Interaction.ReplyPayload.Param1;
        }

        public int Read_color(string codename)
        {
            int result = InvokeCommand("Read_color", codename, null, "", false);
            string col = "未识别";
            // Only a result of exactly 1 decodes Param1 into a colour label; codes outside 1 to 7
            // keep the not-recognised label.
            if (result == 1)
            {
                switch (Gtrms_Interaction.ReplyPayload.Param1)
                {
                    case 1: col = "红"; break;
                    case 2: col = "橙"; break;
                    case 3: col = "黄"; break;
                    case 4: col = "绿"; break;
                    case 5: col = "青"; break;
                    case 6: col = "蓝"; break;
                    case 7: col = "紫"; break;
                    default: break;
                }
            }
            string logmethod = CombiMethodLog("Read_color", codename, "");
            PrintResultLog(logmethod, result, col, "未识别", "无回应");
            // On success the raw colour code Param1 is returned, not the label.
            if (result <= 0) return -1;

            return Gtrms_Interaction.ReplyPayload.Param1;
        }

        public int Infrared(string codename, string on_off)
        {
            return InvokeCommand("Infrared", codename, new object[] { on_off }, "\"" + on_off + "\"");
        }

        public int Buzzer(string codename, string on_off)
        {
            return InvokeCommand("Buzzer", codename, new object[] { on_off }, "\"" + on_off + "\"");
        }

        public int Flip(string codename, string direction)
        {
            var flight = Project.FlightItems.FirstOrDefault(item => item.CodeName == codename);
            // Connected aircraft at 35 or less battery take this branch.
            if (flight != null && flight.Connected && flight.Battery <= 35)
            {
                // The empty code name means no flight method runs, so result is 0 and the log
                // shows the failure keyword given here; it is also what is returned.
                int result = InvokeCommand("Flip", "", new object[] { direction }, "\"" + direction + "\"", true, "完成", "电量低");

                // Two yellow flashes with 300 ms gaps follow, none of them logged.
                InvokeCommand("Light_on", codename, new object[] { Color.Yellow }, string.Format("'{0}'", Color.Yellow), false);
                Task.Delay(300).Wait();
                InvokeCommand("Light_off", codename, null, "", false);
                Task.Delay(300).Wait();
                InvokeCommand("Light_on", codename, new object[] { Color.Yellow }, string.Format("'{0}'", Color.Yellow), false);
                Task.Delay(300).Wait();
                InvokeCommand("Light_off", codename, null, "", false);
                return result;
            }
            return InvokeCommand("Flip", codename, new object[] { direction }, "\"" + direction + "\"");
        }

        public int Clamp(string codename, int power)
        {
            return InvokeCommand("Clamp", codename, new object[] { power }, string.Format("{0}", power));
        }

        public int Clamp_angle(string codename, int angle)
        {
            return InvokeCommand("Clamp_angle", codename, new object[] { angle }, string.Format("{0}", angle));
        }

        public int Detect_qr(string codename, int markID, int range)
        {
            // Clamped like Identify_color_cv, so the script sees 0 for both failure and timeout.
            return Math.Max(0, InvokeCommand("Detect_qr", codename, new object[] { markID, range }, string.Format("{0}, {1}", markID, range), true, "成功", "失败"));
        }

        public int Detect_qr_dir(string codename, string direction, int distance, int markID, int range)
        {
            return Math.Max(0, InvokeCommand("Detect_qr_dir", codename, new object[] { direction, distance, markID, range }, string.Format("\"{0}\", {1}, {2}, {3}", direction, distance, markID, range), true, "成功", "失败"));
        }
        public int Detect_qr_triaxial(string codename, int x, int y, int z, int markID, int range)
        {
            return Math.Max(0, InvokeCommand("Detect_qr_triaxial", codename, new object[] { x, y, z, markID, range }, string.Format("{0}, {1}, {2}, {3}, {4}", x, y, z, markID, range), true, "成功", "失败"));
        }

        public int LedAllOn(string codename, string htmlcolor)
        {
            // The colour string is parsed by ColorTranslator.FromHtml before InvokeCommand's try
            // block, so a parse error reaches the script caller instead of becoming 0.
            return InvokeCommand("Light_on", codename, new object[] { ColorTranslator.FromHtml(htmlcolor) }, "'" + htmlcolor + "'");
        }
        public int LedAllOff(string codename)
        {
            return InvokeCommand("Light_off", codename, null, "");
        }
        public int LedFlicker(string codename, int ms, string htmlcolor)
        {
            // The colour comes before the interval in the argument list, in the reverse of this
            // method's parameter order.
            return InvokeCommand("Light_flicker", codename, new object[] { ColorTranslator.FromHtml(htmlcolor), ms }, string.Format("'{0}', {1} ", htmlcolor, ms));
        }
        public int LedBreathing(string codename, string htmlcolor)
        {
            return InvokeCommand("Light_breathing", codename, new object[] { ColorTranslator.FromHtml(htmlcolor) }, "'" + htmlcolor + "'");
        }
        #endregion
    }
}
