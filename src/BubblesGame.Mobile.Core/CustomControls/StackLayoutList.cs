/*
 * A StackLayout that builds one child per item of ItemsSource from ItemTemplate and gives each
 * child its item as BindingContext. Changing either property clears every child and rebuilds the
 * whole list. The shown code listens to no collection events, so adding to or removing from the
 * same collection object changes nothing until a different source is assigned.
 */
using System.Collections;
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.CustomControls
{
    public class StackLayoutList : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(StackLayoutList), null, propertyChanged: OnItemsChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(StackLayoutList), null, propertyChanged: OnItemsChanged);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable) GetValue(ItemsSourceProperty);
            set
            {
                // Assigning an equal source returns early and causes no rebuild. A different
                // source reaches OnItemsChanged through the bindable property's change callback.
                if (Equals(ItemsSource, value))
                    return;

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate) GetValue(ItemTemplateProperty);
            set
            {
                if (Equals(ItemTemplate, value))
                    return;

                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged(nameof(ItemTemplate));
            }
        }

        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((StackLayoutList) bindable).PopulateItems();
        }

        private void PopulateItems()
        {
            Children.Clear();

            // The list stays empty until both are set. The template's root must be a View, or the
            // cast below throws.
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                var view = (View) ItemTemplate.CreateContent();
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
