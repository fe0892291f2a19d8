/*
 * Represents one selectable server entry, with observable fields that notify bound views when they
 * change. Contains filters entries by country or city text. Icon lazily loads a flag image chosen
 * by Iso3Code, trying a packed application resource first and then a remote image URL, and caches
 * the first image that could be created.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZenroDor.ViewModels
{
    internal partial class ServerViewModel : ObservableObject
    {
        public required string Iso3Code { get; init; }
        [ObservableProperty]
        private string _countryName;
        [ObservableProperty]
        private string _cityName;
        [ObservableProperty]
        private int _expectedPingMs;

        /// <summary>
        /// ReverseUsage is computed from Usage, so setting Usage also raises a change notification
        /// for it; for example, Usage 0.25 gives ReverseUsage 0.75.
        /// </summary>
        [NotifyPropertyChangedFor(nameof(ReverseUsage))]
        [ObservableProperty]
        private double _usage;

        /// <summary>
        /// A product of load and latency, such as 0.5 × 40 ms = 20; it raises no change
        /// notification of its own.
        /// </summary>
        public double SortRank => Usage * ExpectedPingMs;

        public double ReverseUsage => 1 - Usage;

        [ObservableProperty]
        private bool _isPremium;
        private BitmapImage? _icon;

        public bool Contains(string searchText)
        {
            // A blank or whitespace-only query matches every server, so clearing the search shows
            // the full list.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return true;
            }
            // Matching is a case-insensitive substring test of the trimmed query against either
            // name.
            searchText = searchText.Trim().ToLower();
            return CountryName.ToLower().Contains(searchText) || CityName.ToLower().Contains(searchText);
        }

        public ImageSource? Icon
        {
            get
            {
                if (_icon is null)
                {
                    var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    try
                    {
                        Uri uri = new Uri($"pack://application:,,,/{assembly.GetName().Name};component/Assets/Flags/{Iso3Code.ToLower()}.png", UriKind.Absolute);
                        _icon = new BitmapImage(uri);
                    }
                    catch { }
                }
                // Reached when the packed resource could not be loaded; if this fails too, _icon
                // stays null and the next read tries both sources again.
                if (_icon is null)
                {
                    try
                    {
                        Uri uri = new Uri($"{"https://api.service.example/".AsSpan().TrimEnd("/")}/images/flags/{Iso3Code.ToLower()}.png", UriKind.Absolute);
                        _icon = new BitmapImage(uri);
                    }
                    catch { }
                }
                return _icon;
            }
        }
    }
}
