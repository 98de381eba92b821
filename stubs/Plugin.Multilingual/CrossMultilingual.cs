// Stand-in for Plugin.Multilingual: the phone's UI culture, the app's chosen culture (the culture resources are read
// in) and the neutral cultures to choose from.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Plugin.Multilingual
{
    public static class CrossMultilingual
    {
        static IMultilingual current;

        public static IMultilingual Current => current ?? (current = new MultilingualImplementation());
    }

    public interface IMultilingual
    {
        CultureInfo DeviceCultureInfo { get; }
        CultureInfo CurrentCultureInfo { get; set; }
        List<CultureInfo> NeutralCultureInfoList { get; }
    }

    class MultilingualImplementation : IMultilingual
    {
        CultureInfo chosen;

        public CultureInfo DeviceCultureInfo { get; } = CultureInfo.CurrentUICulture;

        public CultureInfo CurrentCultureInfo
        {
            get => chosen ?? DeviceCultureInfo;
            set
            {
                chosen = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                CultureInfo.CurrentUICulture = value;
            }
        }

        public List<CultureInfo> NeutralCultureInfoList => CultureInfo.GetCultures(CultureTypes.NeutralCultures).ToList();
    }
}
