// Stand-in for the POS front: its start, which loads the STCQitaf plug-in only where its licence module is licensed.
using System;
using System.Linq;
using System.Reflection;
using Get.Plugins.STC.Qitaf;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;

namespace Front
{
    public static class Program
    {
        /// <summary>Starts the front with its users, each given as name=PIN.</summary>
        public static void Main(string[] args)
        {
            SetUp(args.Select(arg => arg.Split('=', 2)).Select(pair => new User(pair[0], pair[1])).ToArray());

            var moduleId = typeof(STCQitafPlugin).GetCustomAttribute<PluginLicenseModuleIdAttribute>()!.ModuleId;
            if (!IsLicensed(moduleId))
            {
                Console.WriteLine($"Licence refused for module {moduleId}: STCQitafPlugin is not loaded.");
                return;
            }

            using var plugin = new STCQitafPlugin();
            Console.ReadLine();
        }

        /// <summary>Sets up the front's side of the plug-in API, as the front does before it loads a plug-in.</summary>
        public static OperationService SetUp(params User[] users)
        {
            var operations = new OperationService(users);
            PluginContext.Log = new ConsoleLog();
            PluginContext.Operations = operations;
            return operations;
        }

        /// <summary>The licence answer of this stand-in: it always refuses.</summary>
        private static bool IsLicensed(int moduleId) => false;
    }
}
