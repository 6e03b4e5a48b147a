using System.Windows;
using VelleRex.Language;

namespace VelleRex
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            LangHelper.SetEnum(1);
            SetResource();
            base.OnStartup(e);
        }

        /// <summary>
        /// Puts the texts that the pages bind with DynamicResource into the application resources,
        /// in the current language.
        /// </summary>
        public static void SetResource()
        {
            Current.Resources["Scope_0005"] = LangHelper.GetEnum("Scope_0005");
            Current.Resources["Scope_0007"] = LangHelper.GetEnum("Scope_0007");
            Current.Resources["Watch_0013"] = LangHelper.GetEnum("Watch_0013");
        }
    }
}
