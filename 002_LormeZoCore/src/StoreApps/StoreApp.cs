/*
 * Model for one Store app package in a list. The package fields are plain settable properties.
 * Only IsSelected and Status have backing fields, and their setters go through the inherited Set
 * helper.
 */
using System;
using System.Text.RegularExpressions;
using LormeZo.Core.Util;
using LormeZo.Core.Localization;

namespace LormeZo.Core.StoreApps
{
    public sealed class StoreApp : ObservableObject
    {
        private bool _isSelected;
        private string _status;

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string PackageFullName { get; set; }
        public string PackageFamilyName { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string InstallLocation { get; set; }
        public bool IsBloatware { get; set; }
        public string BloatReason { get; set; }
        public string PublisherText
        {
            get
            {
                // Takes the text after the first CN= up to the next comma and strips double
                // quotes, so "CN=Example, O=Org" gives "Example". With no CN= match it returns
                // Publisher unchanged, which may be null.
                var m = Regex.Match(Publisher ?? "", @"CN=([^,]+)");
                return m.Success ? m.Groups[1].Value.Trim('"') : Publisher;
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }

        public string Status
        {
            get => _status;
            set => Set(ref _status, value);
        }
    }
}
