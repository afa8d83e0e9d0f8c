/*
 * Holds a project's name, device type and aircraft list, which XmlSerializer writes to and reads
 * from a project file. Beside it, a code folder keeps the block workspace XML and a generated
 * Python script. The aircraft collection drives side effects: adding an item connects it and
 * registers it with WebPage, removing one closes and unregisters it, and either change reloads the
 * block workspace. Static MissionState and SelectedFlight are shared by every instance.
 * SaveProject needs ProjectPath and ProjectName set first, which NewProject, SaveProjectAs and
 * OpenProject do.
 */
using CyteVik;
using CyteVik.LogUtil;
using CefSharp;
using CefSharp.Wpf;
using ZenbeDex.Views;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace ZenbeDex.Models
{
    [Serializable]
    [XmlRoot("Project")]
    public class GlobalProjectConfig
    {
        #region 静态成员 

        /// <summary>
        /// Static, so one mission state is shared by all projects; only MissionStart, MissionCancel
        /// and MissionStop change it, through the private setter.
        /// </summary>
        private static MissionState missionState = MissionState.Free;

        [XmlIgnore]
        public static MissionState MissionState
        {
            get => missionState;
            private set => missionState = value;
        }

        private static FlightModel selectedFlight;

        [XmlIgnore]
        public static FlightModel SelectedFlight
        {
            get => selectedFlight;
            set => selectedFlight = value;
        }

        #endregion

        #region 实例成员

        /// <summary>
        /// Created with the instance so that the constructor can subscribe to its changes; a
        /// different collection assigned through the setter is left unsubscribed.
        /// </summary>
        ObservableCollection<FlightModel> flightItems = new ObservableCollection<FlightModel>();
        private string projectName;
        private FlightType flightType;

        [XmlElement(ElementName = "ProjectName")]
        public string ProjectName
        {
            get => projectName;
            set => projectName = value;
        }

        [XmlIgnore]
        public string ProjectPath { get; set; }

        [XmlElement(ElementName = "DeviceType")]
        public FlightType FlightType
        {
            get => flightType;
            set => flightType = value;
        }

        [XmlArray(ElementName = "DroneList")]
        public ObservableCollection<FlightModel> FlightItems
        {
            get => flightItems;
            set => flightItems = value;
        }

        private GlobalProjectConfig()
        {
            FlightItems.CollectionChanged += FlightItems_CollectionChanged;
        }

        /// <summary>
        /// Only the first item of each change is handled, which matches single Add and RemoveAt
        /// calls. Reset returns before UpdateBlocks, so a Clear would neither close aircraft nor
        /// refresh the page; Replace and Move only refresh.
        /// </summary>
        private void FlightItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        FlightModel model = e.NewItems[0] as FlightModel;
                        model.Connect();
                        WebPage.AddFlight(model.Name, model.CodeName);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        FlightModel removeModel = e.OldItems[0] as FlightModel;
                        removeModel.Close();
                        WebPage.RemoveFlight(removeModel.Name, removeModel.CodeName);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        return;
                }
                UpdateBlocks();
            }
            catch (Exception x)
            {
                LogHelper.LogError(x.ToString());
            }
        }

        /// <summary>
        /// Returns true when the document has no root, or its root has no children.
        /// </summary>
        private bool IsEmptyDocument(string blocksXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(blocksXml);
            //xml可能是<xml xmlns="http://www.w3.org/1999/xhtml"></xml>的形式，故添加了ChildNodes.Count判断
            if (doc.ChildNodes.Count > 0 && doc.ChildNodes[0].ChildNodes.Count > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Declared async void, so callers do not wait. It reads the current workspace and, when
        /// that workspace has blocks, refreshes the toolbox and reloads them; an empty workspace is
        /// left alone. Errors are logged.
        /// </summary>
        private async void UpdateBlocks()
        {
            try
            {
                string blocks = await WebPage.BlocksToXml();
                if (!IsEmptyDocument(blocks))
                {
                    WebPage.UpdateToolbox();
                    WebPage.OpenBlocks(blocks);
                }
            }
            catch (Exception x)
            {
                LogHelper.LogError(x.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Builds an unsaved project with one default aircraft. Adding it fires the Add handler, so
        /// that aircraft is connected and registered with WebPage at once, while the name and path
        /// stay unset.
        /// </summary>
        public static GlobalProjectConfig NewTempProject()
        {
            GlobalProjectConfig project = new GlobalProjectConfig();
            project.FlightItems.Add(new FlightModel("192.168.1.1") { Name = "飞行器1" });
            return project;
        }
        public static GlobalProjectConfig NewProject(string fileFullName)
        {
            GlobalProjectConfig project = new GlobalProjectConfig();
            project.FlightItems.Add(new FlightModel("192.168.1.1") { Name = "飞行器1" });
            project.ProjectName = System.IO.Path.GetFileNameWithoutExtension(fileFullName);
            // The project folder is named after the file. For ...\work\demo.torrodor, ProjectName
            // is demo and ProjectPath is ...\work\demo, so SaveProject writes
            // ...\work\demo\demo.torrodor.
            project.ProjectPath = System.IO.Path.GetDirectoryName(fileFullName) + "\\" + project.ProjectName;
            // Puts a start block followed by an end block into the workspace before the first
            // save.
            WebPage.OpenBlocks(@"<xml xmlns=""https://developers.google.com/blockly/xml""><block type=""program_start"" x=""425"" y=""25""><next><block type=""program_end""></block></next></block></xml>");
            project.SaveProject();
            return project;
        }

        public void SaveProject()
        {
            Directory.CreateDirectory(ProjectPath);
            XmlSerializer serializer = new XmlSerializer(typeof(GlobalProjectConfig));
            using (StreamWriter writer = new StreamWriter(ProjectPath + "\\" + ProjectName + ".torrodor", false))
            {
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, "http://www.Project.com");
                serializer.Serialize(writer, this, namespaces);
            }
            // Blocks until the workspace XML and the script are written. Running SaveBlocks
            // through Task.Run keeps its awaits from needing the calling thread, which GetResult
            // holds.
            Task.Run(() => SaveBlocks(ProjectPath)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns the copy saved under the new file's name and a folder derived as in NewProject.
        /// </summary>
        public GlobalProjectConfig SaveProjectAs(string fileFullName)
        {
            GlobalProjectConfig newconfig = new GlobalProjectConfig();
            CommonUtil.DeepCopyByReflect(this, ref newconfig);
            newconfig.ProjectName = System.IO.Path.GetFileNameWithoutExtension(fileFullName);
            newconfig.ProjectPath = System.IO.Path.GetDirectoryName(fileFullName) + "\\" + newconfig.ProjectName;
            newconfig.SaveProject();
            return newconfig;
        }

        /// <summary>
        /// Writes code\webCodeAll.xml, substituting the default start/end program when the
        /// workspace is empty, and then code\webCodeAll.py.
        /// </summary>
        private async Task SaveBlocks(string path)
        {
            Directory.CreateDirectory(path + "\\code");
            string blocks = await WebPage.BlocksToXml();
            if (IsEmptyDocument(blocks))
            {
                blocks = @"<xml xmlns=""https://developers.google.com/blockly/xml""><block type=""program_start"" x=""425"" y=""25""><next><block type=""program_end""></block></next></block></xml>";
            }
            using (StreamWriter writer = new StreamWriter(path + "\\code\\webCodeAll.xml", false))
            {
                writer.Write(blocks);
            }

            string code = await WebPage.BlocksToPython();

            StringBuilder csb = new StringBuilder();
            csb.AppendLine("from gtrms.fc.flight import Flight");
            csb.AppendLine("from gtrms.fc.advanced import *");
            csb.AppendLine("from gtrms.utils import *");
            foreach (var item in FlightItems)
            {
                // Each aircraft becomes a script variable named by its CodeName and constructed
                // with its Ip, so the appended code can use that name.
                csb.AppendLine(item.CodeName + " = Flight(\"" + item.Ip + "\")");
            }
            // start() and end() calls are removed and line endings are converted to CRLF before
            // the code is appended.
            csb.Append(code.Replace("start()", "").Replace("end()", "").Replace("\n", "\r\n"));

            using (StreamWriter writer = new StreamWriter(path + "\\code\\webCodeAll.py", false))
            {
                writer.Write(csb.ToString());
            }
        }

        /// <summary>
        /// Reads the file with DTD processing prohibited and no resolver, so no external entities
        /// are fetched. ProjectPath becomes the file's folder; for a file saved by SaveProject,
        /// that is the project folder itself.
        /// </summary>
        public static GlobalProjectConfig OpenProject(string fileFullName)
        {
            GlobalProjectConfig project = new GlobalProjectConfig();
            XmlSerializer deserializer = new XmlSerializer(typeof(GlobalProjectConfig));
            using (XmlTextReader reader = new XmlTextReader(fileFullName) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
            {
                project = deserializer.Deserialize(reader) as GlobalProjectConfig;
            }
            project.ProjectPath = System.IO.Path.GetDirectoryName(fileFullName);
            return project;
        }

        /// <summary>
        /// Replaces the workspace with the saved code\webCodeAll.xml under the given project
        /// folder; a missing file throws to the caller.
        /// </summary>
        public static void OpenBlocks(string path)
        {
            WebPage.ClearBlocks();
            string xml;
            using (StreamReader reader = new StreamReader(path + "\\code\\webCodeAll.xml", false))
            {
                xml = reader.ReadToEnd();
            }
            WebPage.OpenBlocks(xml);
        }

        /// <summary>
        /// Removes aircraft one at a time instead of calling Clear. Each RemoveAt raises Remove,
        /// which closes and unregisters the model, whereas Clear raises Reset, which the handler
        /// ignores.
        /// </summary>
        public void CloseProject()
        {
            SelectedFlight = null;
            ProjectName = string.Empty;
            ProjectPath = string.Empty;
            WebPage.ClearBlocks();
            while (FlightItems.Count > 0)
            {
                FlightItems.RemoveAt(0);
            }
        }

        /// <summary>
        /// Returns the first aircraft with that CodeName, or null when none matches.
        /// </summary>
        public FlightModel FindFlightItem(string codename)
        {
            return FlightItems.FirstOrDefault(item => item.CodeName == codename);
        }

        public void MissionCancel()
        {
            MissionState = MissionState.RequestStop;
        }

        public void MissionStart()
        {
            MissionState = MissionState.Executing;
        }

        public void MissionStop()
        {
            MissionState = MissionState.Free;
        }
    }
}
