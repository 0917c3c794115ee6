/*
 * Provides an overlay view with a flash toggle. Two opposite bindable flags, FlashIsOn and
 * FlashIsOff, drive the XAML, and two tap handlers raise FlashButtonClicked and flip the flags.
 * Because the view binds to its own properties, the markup can show the button that fits the
 * current state.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PtOverlay : ContentView
    {

        public delegate void FlashButtonClickedDelegate(object sender, EventArgs e);

        public event FlashButtonClickedDelegate FlashButtonClicked;

        public static readonly BindableProperty FlashIsOnProperty = BindableProperty.Create(
            propertyName: "FlashIsOn",
            returnType: typeof(bool),
            declaringType: typeof(PtOverlay),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);


        public static readonly BindableProperty FlashIsOffProperty = BindableProperty.Create(
            propertyName: "FlashIsOff",
            returnType: typeof(bool),
            declaringType: typeof(PtOverlay),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);



        public PtOverlay()
        {
            InitializeComponent();

            // Binding to itself makes the XAML bindings resolve against FlashIsOn and FlashIsOff
            // on this view.
            BindingContext = this;
            FlashIsOn = false;
            // Starts with the off flag set, so the two flags hold opposite values after
            // construction and after each tap.
            FlashIsOff = true;

        }




        private void LightTapped(object sender, EventArgs e)
        {
            // Fires the event before the flags change, and both handlers raise the same event, so
            // a subscriber sees the earlier state and cannot tell which way the toggle went.
            FlashButtonClicked?.Invoke(sender, e);
 
            FlashIsOff = true;
            FlashIsOn = false;
        }


        private void LightTappedOff(object sender, EventArgs e)
        {
            FlashButtonClicked?.Invoke(sender, e);


            FlashIsOff = false;
            FlashIsOn = true;
        }

        #region Properties

        public bool FlashIsOn
        {
            get { return (bool)GetValue(FlashIsOnProperty); }
            set { SetValue(FlashIsOnProperty, value); }
        }


        public bool FlashIsOff
        {
            get { return (bool)GetValue(FlashIsOffProperty); }
            set { SetValue(FlashIsOffProperty, value); }
        }



        #endregion
    }
}
