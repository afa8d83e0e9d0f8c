/*
 * Gives data objects property-change notification raised on the UI thread. It also adds reflection
 * helpers that pair each public property with its Description text, and that copy property values
 * between two objects of the same runtime type.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace CyteVik.ControlsBinding
{
    /*双向绑定准备原则:
     * 订阅INotifyPropertyChanged接口
     * 集合需要考虑浅拷贝问题
     */
    public class BindableBase:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Always stores the value, with no equality check, so every call raises PropertyChanged
        /// even when nothing changed. The event goes through Invoke on the first open form, which
        /// blocks the caller until the UI thread has run the handlers.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value,[CallerMemberName] string propertyName = null)
        { 
            field = value;
            // With no open form, or with the first form being disposed, the field is still updated
            // but no notification is sent.
            if ( Application.OpenForms.Count == 0 || Application.OpenForms[0].Disposing || Application.OpenForms[0].IsDisposed)
                return;
            Application.OpenForms[0]?.Invoke(new Action(() => {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }));
        }
    }

    public static class BindableBaseExtension
    {
        /// <summary>
        /// 获取描述
        /// </summary>
        /// <param name="bindData"></param>
        /// <returns>描述,属性名</returns>
        public static Tuple<string,string>[] GetDescription(this BindableBase bindData)
        {
            // Items follow GetProperties order, and each holds the Description text (or the
            // property name when there is none) followed by the name.
            PropertyInfo[] pis = bindData.GetType().GetProperties();
            var vs = new Tuple<string, string>[pis.Length];
            for (int i=0;i< pis.Length;i++)
            {
                var adAttributes = (DescriptionAttribute[])pis[i].GetCustomAttributes(typeof(DescriptionAttribute), false);
                string name = pis[i].Name;
                // If several Description attributes are found, the last one wins; inherited ones
                // are skipped because the lookup passes false.
                foreach (DescriptionAttribute attribute in adAttributes)
                {
                    name = attribute.Description;
                }
                vs[i] = Tuple.Create(name, pis[i].Name);
            }
            return vs;
        }

        /// <summary>
        /// Reads every public property from dest and writes it into source, skipping properties
        /// whose type derives from BindableBase. A property typed exactly BindableBase is not a
        /// subclass of itself, so it is copied. A null argument is ignored, and differing runtime
        /// types throw ArgumentNullException.
        /// </summary>
        public static void Load(this BindableBase source, BindableBase dest)
        {
            if (source == null || dest == null)
                return;
            var sourceType = source.GetType();
            if (sourceType != dest.GetType())
                throw new ArgumentNullException("参数类型不一致");
            PropertyInfo[] sourcePis = sourceType.GetProperties();
            for (int i = 0; i < sourcePis.Length; i++)
            {
                if (!sourcePis[i].PropertyType.IsSubclassOf(typeof(BindableBase)))
                    sourcePis[i].SetValue(source, sourcePis[i].GetValue(dest));
            }
        }
    }
}
