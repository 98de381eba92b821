/*
 * A XAML markup extension that turns a resource key in Text into the string for the culture
 * CrossMultilingual currently reports. When the resource has no entry for that key, the key itself
 * is shown.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;
using Plugin.Multilingual;

namespace GarviVel.Helper
{
    [Xamarin.Forms.ContentProperty("Text")]
    class TranslateExtension : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// Looks up Text in the shared resource manager for the current culture. A null Text gives
        /// an empty string; a missing resource gives back Text unchanged, e.g. an unknown key
        /// "Save" shows as "Save".
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            CultureInfo ci = CrossMultilingual.Current.CurrentCultureInfo;

            string translation = resmgr.Value.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text;
            }
            return translation;
        }

        private const string ResourceId = "GarviVel.AppResources";

        /// <summary>
        /// Built on first use and then shared by every instance. It reads the
        /// "GarviVel.AppResources" resources embedded in this class's assembly.
        /// </summary>
        public static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(
            () => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));
    }
}
