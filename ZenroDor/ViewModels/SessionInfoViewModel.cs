/*
 * Shows live statistics for an active session. Speeds and elapsed time are computed on each read
 * from DataCounter and the start time; a one-second DispatcherTimer raises change notifications so
 * bound views re-read them. Start records the start time, attaches the tick handler and refreshes
 * immediately, while Stop detaches the handler and pushes one final refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenroDor.Commons;
using ZenroDor.Models;
using System;
using System.Windows.Threading;

namespace ZenroDor.ViewModels
{
    internal partial class SessionInfoViewModel : ObservableObject, IDisposable
    {
        private DataCounter _dataCounter;
        private ServerInfo _serverInfo;
        private DispatcherTimer _refreshTimer;
        /// <summary>
        /// Set only by Start; until then it holds DateTime.MinValue, so SessionDuration is
        /// meaningful only after Start.
        /// </summary>
        private DateTime _startDate;
        public SessionInfoViewModel(ServerInfo serverInfo, DataCounter dataCounter)
        {
            _serverInfo = serverInfo;
            _dataCounter = dataCounter;

            // The timer is created stopped, with no handler attached, so nothing refreshes until
            // Start is called.
            _refreshTimer = new DispatcherTimer();
            _refreshTimer.Interval = TimeSpan.FromSeconds(1);
        }
         public TimeSpan SessionDuration => DateTime.Now - _startDate;

        public string DownloadSpeed => TextHelper.SpeedFriendlyString(_dataCounter.GetDownloadSpeed());

        public string UploadSpeed => TextHelper.SpeedFriendlyString(_dataCounter.GetUploadSpeed());

        public string Ip => _serverInfo.EndPoint.Address.ToString();

        [ObservableProperty]
        private System.Windows.Media.ImageSource? _icon;

        [ObservableProperty]
        private int _ping;

        public string Country => _serverInfo.CountryName;

        [ObservableProperty]
        private string? _city;

        /// <summary>
        /// These properties have no backing field, so these notifications are the only thing that
        /// makes bound views re-read them.
        /// </summary>
        private void RefreshTick(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(DownloadSpeed));
            OnPropertyChanged(nameof(UploadSpeed));
            OnPropertyChanged(nameof(SessionDuration));
        }

        public void Stop()
        {
            // Start attaches the handler on every call, so detaching it here keeps one
            // subscription across repeated Start and Stop pairs.
            _refreshTimer.Tick -= RefreshTick;
            _refreshTimer.Stop();
            RefreshTick(null, null);
        }
        public void Start()
        {
            _startDate = DateTime.Now;
            _refreshTimer.Tick += RefreshTick;
            _refreshTimer.Start();
            RefreshTick(null, null);
        }

        public void Dispose()
        {
            _refreshTimer?.Stop();
            _refreshTimer = null;
        }
    }
}
