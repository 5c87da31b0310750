// Stand-in for the theming and localisation part of NP.Avalonia.Visuals, which no registry serves.
// Only what the launcher calls: a ThemeLoader in the application's resources that merges the
// dictionary of the selected theme (here a language), found by name with ResourceTreeHelper.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace NP.Avalonia.Visuals.ThemingAndL10N
{
    public class ThemeInfo
    {
        public string Id { get; set; }
        public Uri ResourceUrl { get; set; }
    }

    public class ThemeLoader : ResourceDictionary, ISupportInitialize
    {
        string _selectedThemeId;
        bool _initializing;

        public string Name { get; set; }

        public List<ThemeInfo> Themes { get; } = new List<ThemeInfo>();

        public string SelectedThemeId
        {
            get => _selectedThemeId;
            set
            {
                _selectedThemeId = value;
                if (!_initializing)
                {
                    LoadSelectedTheme();
                }
            }
        }

        public T GetResource<T>(string key)
        {
            return TryGetResource(key, null, out object value) ? (T)value : default;
        }

        void LoadSelectedTheme()
        {
            ThemeInfo theme = Themes.Find(t => t.Id == _selectedThemeId);
            MergedDictionaries.Clear();
            if (theme != null)
            {
                MergedDictionaries.Add((IResourceProvider)AvaloniaXamlLoader.Load(theme.ResourceUrl));
            }
        }

        void ISupportInitialize.BeginInit() => _initializing = true;

        void ISupportInitialize.EndInit()
        {
            _initializing = false;
            LoadSelectedTheme();
        }
    }

    public static class ResourceTreeHelper
    {
        public static ThemeLoader GetThemeLoader(IResourceDictionary resources, string name)
        {
            foreach (IResourceProvider provider in resources.MergedDictionaries)
            {
                if (provider is ThemeLoader loader && loader.Name == name)
                {
                    return loader;
                }
                if (provider is IResourceDictionary dictionary && GetThemeLoader(dictionary, name) is ThemeLoader found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

namespace NP.Avalonia.Visuals.Behaviors
{
}
