/*
 * Runs the single-instance overlay process: startup claims a named mutex, then Application_Startup
 * reads the settings, watches them for changes and starts a timer. Each settings change and each
 * timer tick calls UpdateOverlay. UpdateOverlay either hides the window or builds a fresh entry
 * list with GenerateEntries and hands it to the shared OverlayWindow through the dispatcher.
 * GenerateEntries pulls hostname, network addresses, NVIDIA display status, version and OS text on
 * demand, filtered by the configured component names. The _settings field is the shared state: the
 * watcher replaces it and the timer reads whatever it holds at each tick.
 */
using LibCommon;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Windows;
using System.Timers;
using System.Linq;

namespace Overlay
{
    public sealed partial class App : Application, IDisposable
    {
        /// <summary>
        /// Single window for the whole process; every update reaches it on the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        static readonly OverlayWindow OverlayWindow = new();
        /// <summary>
        /// Font sizes for GPU header lines and per-output lines; entries without an explicit size
        /// keep the OverlayEntry default.
        /// </summary>
        private const int DisplayGroupFontSize = 18;
        private const int DisplayOutputFontSize = 14;
        /// <summary>
        /// Upper bound on a GPU header's length, ellipsis included, enforced by
        /// TruncateWithEllipsis.
        /// </summary>
        private const int DisplayGpuNameMaxLength = 34;
        /// <summary>
        /// Makes Dispose(bool) run its cleanup at most once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Held from OnStartup until exit or Dispose; created with initial ownership, so the first
        /// process owns it.
        /// </summary>
        private Mutex? _instanceMutex;

        public void Dispose()
        { 
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.InitializeLogger(nameof(Overlay));

            // Ensure only one instance of Overlay can run at a time
            bool isFirstInstance;
            // The Local\ prefix scopes the name to the current session, so one overlay runs per
            // session; isFirstInstance is false when the mutex already existed.
            _instanceMutex = new Mutex(true, @"Local\Brasarix_Toolbox_Overlay_InstanceMutex", out isFirstInstance);
            
            if (!isFirstInstance)
            {
                Logger.LogWarning("Another instance of the Overlay is already running. Exiting.");
                // Environment.Exit ends the process at once, before base.OnStartup and the Startup
                // handler run.
                Environment.Exit(0);
                return;
            }

            // Terminate if parent process exits
            ParentAttacher.CloseWithParent();

            // Logs crashes from any thread; the handler only records the error and does not keep
            // the process alive.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                Logger.LogError("Unhandled exception", (Exception)args.ExceptionObject);
            };
            base.OnStartup(e);
        }

        /// <summary>
        /// Releases the instance mutex so a new overlay can start, and stops the timer so no tick
        /// runs during shutdown.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            _instanceMutex?.ReleaseMutex();
            _instanceMutex?.Dispose();
            
            _timer?.Stop();

            base.OnExit(e);
        }

        /// <summary>
        /// Same cleanup as OnExit, guarded by _disposed; with no unmanaged fields, the
        /// disposing=false path only sets the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            
            if (disposing)
            {
                _instanceMutex?.ReleaseMutex();
                _instanceMutex?.Dispose();

                _timer?.Stop();
            }

            _disposed = true;
        }
        /// <summary>
        /// Latest settings; replaced by the watcher callback and read by every timer tick, so
        /// changes apply without restarting the timer.
        /// </summary>
        private OverlaySettings? _settings;
        private SettingsUtil<OverlaySettings>? _settingsUtil;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why UpdateOverlay
        /// routes window work through the Dispatcher.
        /// </summary>
        private System.Timers.Timer? _timer;

        /// <summary>
        /// Lazily yields overlay lines in a fixed order: hostname, then the network, display,
        /// BRASARIX version and OS sections selected by Components. The value "all" enables every
        /// section, and names are matched case-sensitively. Nothing runs until the caller
        /// enumerates, so each section's queries happen during ToList in UpdateOverlay.
        /// </summary>
        private static IEnumerable<OverlayEntry> GenerateEntries(OverlaySettings overlayConfig)
        {
            bool showAll = overlayConfig.Components.Contains("all");
            // One blank entry object, reused as the spacer between sections.
            var newline = new OverlayEntry();

            var hostname = Dns.GetHostName();
            yield return new OverlayEntry { Text = hostname };
            Logger.LogDebug("Hostname: " + hostname);

            if (showAll || overlayConfig.Components.Contains("network"))
            {
                yield return newline;

                foreach (var nic in Nic.GetNics())
                {
                    var nicLine = $"{nic.Name}: {nic.Ipv4}";
                    yield return new OverlayEntry { Text = nicLine, FontSize = DisplayOutputFontSize };
                    Logger.LogDebug(nicLine);
                }
            }

            if (showAll || overlayConfig.Components.Contains("display"))
            {
                yield return newline;


                // Groups displays by GpuKey in order of first appearance; each group yields a
                // header, then one line per output.
                foreach (var displayGroup in NvidiaStatusClient.GetDisplays().GroupBy(display => display.GpuKey))
                {
                    var displays = displayGroup.ToList();
                    // Header text is the first display's GpuName cut to 34 characters: a
                    // 40-character name becomes its first 31 characters plus '...'.
                    var headerLine = TruncateWithEllipsis(displays[0].GpuName, DisplayGpuNameMaxLength);
                    yield return new OverlayEntry
                    {
                        Text = headerLine,
                        FontSize = DisplayGroupFontSize,
                        Kind = OverlayEntryKind.DisplayGroupHeader
                    };
                    Logger.LogDebug(headerLine);

                    foreach (var display in displays)
                    {
                        string edidSuffix = display.HasOverride ? " [EDID]" : "";
                        string syncSuffix = display.HasSync ? " [SYNC]" : "";
                        // Invariant culture keeps '.' as the decimal separator whatever the
                        // locale; a line reads like 'DP-1: 1920 x 1080 @ 59.940 Hz [EDID] [SYNC]'.
                        string hz = display.RefreshRateHz.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                        var displayLine = $"{FormatDisplayPortName(display.PortName)}: {display.Width} x {display.Height} @ {hz} Hz{edidSuffix}{syncSuffix}";
                        yield return new OverlayEntry
                        {
                            Text = displayLine,
                            FontSize = DisplayOutputFontSize,
                            Kind = OverlayEntryKind.DisplayOutput
                        };
                        Logger.LogDebug(displayLine);
                    }
                }

                // Second snapshot read; within the 30 s cache window it reuses the data that
                // GetDisplays fetched.
                string? incomingSyncLabel = NvidiaStatusClient.GetIncomingSyncLabel();
                if (!string.IsNullOrWhiteSpace(incomingSyncLabel))
                {
                    var incomingLine = $"Incoming: {incomingSyncLabel}";
                    yield return new OverlayEntry { Text = incomingLine, FontSize = DisplayOutputFontSize };
                    Logger.LogDebug(incomingLine);
                }
            }

            // This spacer is emitted even when no later section is enabled.
            yield return newline;

            if (showAll || overlayConfig.Components.Contains("brasarix"))
            {
                // The pattern match skips the line when no version string is returned.
                if (Brasarix.GetDefaultVersion() is string version)
                {
                    var versionLine = "BRASARIX " + version;
                    yield return new OverlayEntry { Text = versionLine };
                    Logger.LogDebug(versionLine);
                }
            }

            if (showAll || overlayConfig.Components.Contains("os-version"))
            {
                (string os, string pxi) = Brasarix.GetWindowsVersionInfo();

                // Each part of the tuple is shown only when non-null, so one can appear without
                // the other.
                if (os is not null)
                {
                    yield return new OverlayEntry { Text = os };
                    Logger.LogDebug(os);
                }

                if (pxi is not null)
                {
                    var pxiLine = "PXi " + pxi;
                    yield return new OverlayEntry { Text = pxiLine };
                    Logger.LogDebug(pxiLine);
                }
            }
        }

        /// <summary>
        /// Runs on whichever thread delivered the settings or ticked the timer, and dispatches all
        /// window access to the UI thread. A hidden config only hides a visible window; otherwise
        /// the entries are rebuilt and the window is shown if needed.
        /// </summary>
        private void UpdateOverlay(OverlaySettings config)
        {
            if (config.IsHidden)
            {
                Dispatcher.Invoke(() =>
                {
                    if (!OverlayWindow.IsVisible)
                    {
                        return;
                    }

                    Logger.LogInfo("Hiding overlay window");
                    OverlayWindow.Hide();
                });
            }
            else
            {
                try
                {
                    // ToList forces all queries here, outside the Dispatcher callback, and raises
                    // any section's exception inside this try, so UpdateEntries is skipped for
                    // this update.
                    var list = GenerateEntries(config).ToList();
                    Dispatcher.Invoke(() =>
                    {
                        OverlayWindow.UpdateEntries(list);
                    });
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error generating entries", ex);
                }

                // Runs even after a generation error, so the window is still shown.
                Dispatcher.Invoke(() =>
                {
                    if (OverlayWindow.IsVisible)
                    {
                        return;
                    }

                    Logger.LogInfo("Showing overlay window");
                    OverlayWindow.Show();
                });
            }
        }

        /// <summary>
        /// Awaits the first settings read, then registers the watcher before checking that read for
        /// null.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            _settingsUtil = new SettingsUtil<OverlaySettings>(nameof(Overlay));

            _settings = await _settingsUtil.ReadSettingsAsync();

            // Null reads are ignored and the previous settings kept; non-null ones redraw
            // immediately.
            _settingsUtil.Watch(settings =>
            {
                if (settings is not null)
                {
                    _settings = settings;
                    UpdateOverlay(_settings);
                }

                return Task.CompletedTask;
            }, 300);

            // If the first read yields null, there is no initial draw and no timer; later watched
            // changes still redraw once per change.
            if (_settings is null)
            {
                return;
            }
            
            UpdateOverlay(_settings);

            // Interval is in milliseconds and comes from settings (default 3000).
            _timer = new System.Timers.Timer(_settings.UpdateInterval);
            _timer.Elapsed += (_, _) =>
            {
                UpdateOverlay(_settings);
                // Reapplying Interval after each tick lets a changed UpdateInterval take effect
                // for the next period.
                _timer.Interval = _settings.UpdateInterval;
            };
            _timer.Start();
        }

        /// <summary>
        /// Shortens ports whose names start with 'DisplayPort' in any case, e.g. 'DisplayPort-2'
        /// becomes 'DP-2'; other names pass through unchanged.
        /// </summary>
        private static string FormatDisplayPortName(string portName)
        {
            if (!portName.StartsWith("DisplayPort", StringComparison.OrdinalIgnoreCase))
            {
                return portName;
            }

            return "DP" + portName["DisplayPort".Length..];
        }

        /// <summary>
        /// Returns the text unchanged if blank or within maxLength. Otherwise it keeps maxLength -
        /// 3 characters, trims trailing spaces and appends '...', giving at most maxLength
        /// characters. For maxLength of 3 or less it returns that many dots.
        /// </summary>
        private static string TruncateWithEllipsis(string text, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Length <= maxLength)
            {
                return text;
            }

            if (maxLength <= 3)
            {
                return new string('.', maxLength);
            }

            return text[..(maxLength - 3)].TrimEnd() + "...";
        }
    }

    /// <summary>
    /// Interface name and IPv4 text for one address on an active interface.
    /// </summary>
    public class Nic
    {
        public string Name { get; set; } = "";

        public string Ipv4 { get; set; } = "";

        /// <summary>
        /// Yields only Wi-Fi and Ethernet interfaces that are up, one Nic per IPv4 unicast address;
        /// loopback, tunnel and other types are skipped.
        /// </summary>
        public static IEnumerable<Nic> GetNics()
        {
            foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                bool isRelevantType = iface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                       || iface.NetworkInterfaceType == NetworkInterfaceType.Ethernet;

                if (!isRelevantType) 
                    continue;

                foreach (var addr in iface.GetIPProperties().UnicastAddresses)
                {
                    bool isIpv4 = addr.Address.AddressFamily == AddressFamily.InterNetwork;
                    bool isUp = iface.OperationalStatus == OperationalStatus.Up;

                    if (isIpv4 && isUp)
                    {
                        yield return new Nic { 
                            Name = iface.Name,
                            Ipv4 = addr.Address.ToString() 
                        };
                    }
                }
            }
        }
    }

    /// <summary>
    /// One display output as shown in the overlay; a collapsed mosaic carries its first member's
    /// values with OR-ed flags.
    /// </summary>
    public class NvidiaDisplayInfo
    {
        public string DisplayId { get; set; } = string.Empty;

        /// <summary>
        /// GpuKey groups outputs under one header; GpuName supplies the header text.
        /// </summary>
        public string GpuKey { get; set; } = string.Empty;

        public string GpuName { get; set; } = string.Empty;

        public string PortName { get; set; } = string.Empty;

        /// <summary>
        /// Outputs sharing a non-blank MosaicGroupId are merged by CollapseMosaicDisplays.
        /// </summary>
        public string MosaicGroupId { get; set; } = string.Empty;

        public int Width { get; set; }

        public int Height { get; set; }

        public double RefreshRateHz { get; set; }

        /// <summary>
        /// HasOverride means the EDID comes from a file; HasSync means the output is in a sync
        /// server or client state.
        /// </summary>
        public bool HasOverride { get; set; }

        public bool HasSync { get; set; }
    }

    /// <summary>
    /// Result of one status fetch, cached by NvidiaStatusClient; an empty instance stands for no
    /// data.
    /// </summary>
    public class OverlayDisplaySnapshot
    {
        public List<NvidiaDisplayInfo> Displays { get; set; } = new();

        public string? IncomingSyncLabel { get; set; }
    }
}
