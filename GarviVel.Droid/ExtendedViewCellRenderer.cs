using Android.Views;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.Content;
using Android.Graphics;

using GarviVel.CustomRenders;
using Xamarin.Forms.Platform.Android;

using ListView = Xamarin.Forms.ListView;
using AView = Android.Views.View;
using System.ComponentModel;

[assembly: Xamarin.Forms.ExportRenderer(typeof(GarviVel.CustomRenders.ExtendedViewCell), typeof(GarviVel.Droid.ExtendedViewCellRenderer))]
namespace GarviVel.Droid
{
    public class ExtendedViewCellRenderer : ViewCellRenderer
    {
        private  AView _cellCore;
        private  Drawable _unselectedBackground;
        private bool _selected;

        /// <summary>
        /// Called for each cell view. The selection state stays when the cell's view is bound again,
        /// and the view's own background is stored only while unselected, so deselecting restores
        /// it and not the highlight.
        /// </summary>
        protected override AView GetCellCore(Xamarin.Forms.Cell item, AView convertView, ViewGroup parent, Context context)
        {

            _cellCore = base.GetCellCore(item, convertView, parent, context);
            if (!_selected)
                _unselectedBackground = _cellCore.Background;
            return _cellCore;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnCellPropertyChanged(sender, e);
            if (e.PropertyName == "IsSelected")
            {
                // Each IsSelected change toggles the stored state instead of reading the new
                // value. This relies on changes alternating between selected and deselected.
                _selected=!_selected;
                if(_selected)
                {
                    var cell = sender as ExtendedViewCell;
                    _cellCore.SetBackgroundColor(cell.SelectedBackgroundColor.ToAndroid());
                }
                else
                {
                    _cellCore.SetBackground(_unselectedBackground);
                }
            }
        }
    }
}
