namespace ZenbeDex.Models
{
    /// <summary>
    /// 模式项: 名称和页面地址
    /// </summary>
    public class ModeItem
    {
        public string Name { get; set; }

        /// <summary>
        /// Relative page URI that the main frame navigates to.
        /// </summary>
        public string Link { get; set; }
    }
}
