/*
 * Runs the WPF app's startup. The constructor takes a named mutex built from the executable's path
 * to tell whether another copy of the same executable is already running. OnStartup loads the
 * language dictionary, then either wires up crash logging and continues or shuts down. It then
 * picks a theme from the high-contrast flag and the registry light-theme value and loads the
 * matching dictionary into a merged resource slot. OnExit closes the mutex.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using WDADesktopService.Helpers;
using Windows.Storage;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using System.Windows.Threading;

namespace WDADesktopService
{
    public partial class App : Application
    {
        /// <summary>
        /// Set in the constructor, so it is ready before OnStartup reads it.
        /// </summary>
        private bool isSingleInstance;
        private Mutex singleInstancingMutex;
        private const string WindowsColorRegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string WindowsColorRegistryValueName = "SystemUsesLightTheme";
        private Dictionary<NotificationTheme, string> themeResourcesDict;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [System.Security.SecurityCritical]
        public App()
        {
            isSingleInstance = IsSingleInstance();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [System.Security.SecurityCritical]
        private bool IsSingleInstance()
        {
            // Mutex names cannot contain backslashes, so the executable path becomes a flat name.
            // For example, C:\App\x.exe becomes C<<App<x.exe.
            string assemblyLoc = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            char subst = '<';

            int maxPath = 260;
            assemblyLoc = assemblyLoc.Replace(Path.VolumeSeparatorChar, subst)
                .Replace(Path.PathSeparator, subst)
                .Replace(Path.DirectorySeparatorChar, subst)
                .Replace(Path.AltDirectorySeparatorChar, subst);

            // Shorten the name if it exceeds maximum allowed path
            if (assemblyLoc.Length > maxPath)
            {
                // Keeps the last 260 characters, so the end of the path, including the file name,
                // still takes part in the name.
                assemblyLoc = assemblyLoc.Substring(assemblyLoc.Length - maxPath, maxPath);
            }

            // Acquire the single instancing lock
            bool createdNew;
            // The mutex is owned on creation. createdNew is false when a mutex with this name
            // already exists. Upper-casing makes paths that differ only in case share one mutex.
            singleInstancingMutex = new Mutex(true, assemblyLoc.ToUpperInvariant(), out createdNew);
            return createdNew;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before the instance check, so it happens even when this process is about to
            // shut down.
            InitializeLanguage();
            if (isSingleInstance)
            {
                // Add global error handler
                DispatcherUnhandledException += App_DispatcherUnhandledException;

                // The exception handler is attached before base.OnStartup raises Startup.
                base.OnStartup(e);
            }
            else
            {
                this.Shutdown();
            }

            // These theme steps run whichever branch was taken. WatchTheme must come after
            // InitializeThemeDictionaries and before ApplyThemeResources, which reads both
            // CurrentTheme and the dictionary.
            InitializeThemeDictionaries();
            WatchTheme();
            ApplyThemeResources();
            // Every change to ApplicationData calls LocalSettingManager.LocalSettingChanged
            // directly from the event.
            ApplicationData.Current.DataChanged += (data, obj) => { LocalSettingManager.LocalSettingChanged(); };   // Avoid the latency in LocalSetting
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left false, so after logging and telemetry WPF keeps its default
            // handling of the exception.
            ModernLogging.Error("App_DispatcherUnhandledException", e.Exception);
            TelemetryHelper.Instance.TelemetryTrackEventCrash(e.Exception);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The null check guards the case where the constructor never assigned the mutex.
            if (this.singleInstancingMutex != null)
            {
                this.singleInstancingMutex.Close();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Initialize application supported language.
        /// </summary>
        private void InitializeLanguage()
        {
            var currentLanguageId = LanguageHelper.GetSimplifiedLangId();

            // Load corresponding resource
            var currentLanguageResource = (ResourceDictionary)Application.LoadComponent(new Uri(@"Resource/Language/" + currentLanguageId + @"/Resources.xaml", UriKind.Relative));

            // Expects the second merged dictionary to already hold one nested dictionary, which is
            // swapped out. RemoveAt throws if that list is empty. The new language dictionary is
            // added last.
            Resources.MergedDictionaries[1].MergedDictionaries.RemoveAt(0);
            Resources.MergedDictionaries[1].MergedDictionaries.Add(currentLanguageResource);
        }

        #region Theme Attach

        /// <summary>
        /// Stays Dark until WatchTheme computes the real theme.
        /// </summary>
        NotificationTheme CurrentTheme = NotificationTheme.Dark;

        private void InitializeThemeDictionaries()
        {
            // Holds one XAML path for each of the three themes. ApplyThemeResources throws
            // KeyNotFoundException for any other CurrentTheme value.
            themeResourcesDict = new Dictionary<NotificationTheme, string>();

            themeResourcesDict.Add(NotificationTheme.Dark, @"Themes/DarkThemeResources.xaml");
            themeResourcesDict.Add(NotificationTheme.Light, @"Themes/LightThemeResources.xaml");
            themeResourcesDict.Add(NotificationTheme.HighContrast, @"Themes/HighContrastThemeResources.xaml");
        }

        private void ApplyThemeResources()
        {
            var newThemeResource = (ResourceDictionary)Application.LoadComponent(new Uri(themeResourcesDict[CurrentTheme], UriKind.Relative));

            // Replaces the first nested dictionary of the first merged dictionary in place, so
            // that slot must already exist.
            Resources.MergedDictionaries[0].MergedDictionaries[0] = newThemeResource;
        }

        private void WatchTheme()
        {
            var initialWindowsColor = GetWindowsColorMode();
            var initialIsHighContrast = SystemParameters.HighContrast;
            // Read only once, at startup, from the current system settings.
            CurrentTheme = CalculateTheme(initialIsHighContrast, initialWindowsColor);
        }

        private NotificationTheme CalculateTheme(bool isHighContrast, NotificationTheme initialWindowsColor)
        {
            // High contrast takes priority over the light or dark registry value.
            if (isHighContrast)
            {
                return NotificationTheme.HighContrast;
            }

            return initialWindowsColor; // windows color or light/dark mode.
        }

        /// <summary>
        /// Returns the Windows themes app based on the windows system color registry setting. If the Windows
        /// system color key can not be read, returns NotificationTheme.Dark.
        /// </summary>
        private static NotificationTheme GetWindowsColorMode()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(WindowsColorRegistryKeyPath))
            {
                var themeValue = key?.GetValue(WindowsColorRegistryValueName);
                if (themeValue == null)
                {
                    // Default to dark mode if registry value is absent
                    return NotificationTheme.Dark;
                }

                // A registry DWORD of 1 gives Light and 0 gives Dark. A value that is not an int
                // makes the cast throw.
                return (int)themeValue > 0 ? NotificationTheme.Light : NotificationTheme.Dark;
            }
        }

        #endregion
    }

}
