using System;
using System.Windows;
using GALRILOR;

namespace ModuleHost
{
    /// <summary>
    /// Does the configurator's part: creates the module, activates it and shows it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application app = new Application();
            Module_GALRILOR module = new Module_GALRILOR();
            module.ActivateModule();
            Window window = new Window
            {
                Title = module.GetName() + " (" + module.GetObjectName() + ")",
                Icon = module.GetImage(),
                Content = module
            };
            app.Run(window);
        }
    }
}
