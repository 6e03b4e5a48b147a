// Stand-in for HandyControl's GrowlInfo: what a Growl message shows, where and for how long.
namespace HandyControl.Data
{
    public class GrowlInfo
    {
        public string Message { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// Seconds the message stays in its panel.
        /// </summary>
        public int WaitTime { get; set; }
    }
}
