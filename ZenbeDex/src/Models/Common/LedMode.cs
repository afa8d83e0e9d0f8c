namespace ZenbeDex.Models
{
    public enum LedModeF650
    {
        MODE_OFF = 0,          //灯光关闭
        MODE_MONOCHROME,       //单色
        MODE_FLICKER,          //闪烁
        MODE_BREATHING,        //呼吸
        MODE_MIXRG,			   //红绿黄灯模式
        MODE_RAINBOW,          //彩虹灯
        BOOT_BREATHING,        //并行呼吸
        /// <summary>
        /// This equals the count of modes before it, 7, only while it stays last.
        /// </summary>
        MODE_NUM,              //总呼吸灯模式数
    }
}
