/*
 * Starts gtrms_python.exe from the application's base directory, sends it code and logs each
 * non-empty line it prints, and stops it on Close. WriteLine and Close both act on the process
 * that RunPythonInteraction started, through the one static _process.
 */
using System;
using System.Diagnostics;
using System.IO;
using CyteVik.LogUtil;

namespace ZenbeDex.Models
{
    /// <summary>
    /// 不等待回复的命令: 由gtrms_python.exe执行
    /// </summary>
    public static class Gtrms_python
    {
        private static PythonProcess _process = new PythonProcess();

        public static void RunPythonInteraction()
        {
            string pyPath = AppDomain.CurrentDomain.BaseDirectory + "gtrms_python.exe";
            if (!File.Exists(pyPath))
            {
                LogHelper.LogError("未能找到" + pyPath);
                return;
            }
            _ = _process.RunProcessAsync(pyPath, "", "", -1, OutputDataReceived);
        }

        public static void WriteLine(string pyCode)
        {
            _process.WriteLine(pyCode);
            // Each call sends the code and then a separate EOF line, so a multi-line pyCode still
            // ends with exactly one EOF marker.
            _process.WriteLine("EOF");
        }

        public static void Close()
        {
            _process.Close();
            _process.StopProcess("gtrms_python");
        }

        private static void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
                LogHelper.LogInfo("Gtrms_python | " + e.Data);
        }
    }
}
