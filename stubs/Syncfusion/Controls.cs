// Stand-in for the smaller Syncfusion controls: SfCircularProgressBar, SfCheckBox.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    /// <summary>
    /// This stub keeps only these mode and colour values and draws nothing; the real Syncfusion
    /// progress bar also carries Progress, Minimum and Maximum and renders the bar.
    /// </summary>
    public abstract class ProgressBarBase : View
    {
        public static readonly BindableProperty IsIndeterminateProperty = BindableProperty.Create(nameof(IsIndeterminate), typeof(bool), typeof(ProgressBarBase), false);
        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(ProgressBarBase), Color.Default);
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBarBase), Color.Default);

        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }

        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }

        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
    }

    public class SfCircularProgressBar : ProgressBarBase
    {
        public static readonly BindableProperty IndicatorOuterRadiusProperty = BindableProperty.Create(nameof(IndicatorOuterRadius), typeof(double), typeof(SfCircularProgressBar), 1d);
        public static readonly BindableProperty IndicatorInnerRadiusProperty = BindableProperty.Create(nameof(IndicatorInnerRadius), typeof(double), typeof(SfCircularProgressBar), 0.75d);
        public static readonly BindableProperty ShowProgressValueProperty = BindableProperty.Create(nameof(ShowProgressValue), typeof(bool), typeof(SfCircularProgressBar), true);

        public double IndicatorOuterRadius { get => (double)GetValue(IndicatorOuterRadiusProperty); set => SetValue(IndicatorOuterRadiusProperty, value); }

        public double IndicatorInnerRadius { get => (double)GetValue(IndicatorInnerRadiusProperty); set => SetValue(IndicatorInnerRadiusProperty, value); }

        public bool ShowProgressValue { get => (bool)GetValue(ShowProgressValueProperty); set => SetValue(ShowProgressValueProperty, value); }
    }
}

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }

    public class SfCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfCheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfCheckBox)b).StateChanged?.Invoke(b, new StateChangedEventArgs((bool?)n)));
        public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(SfCheckBox), Color.Default);
        public static readonly BindableProperty UncheckedColorProperty = BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(SfCheckBox), Color.Default);

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public Color CheckedColor { get => (Color)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }

        public Color UncheckedColor { get => (Color)GetValue(UncheckedColorProperty); set => SetValue(UncheckedColorProperty, value); }

        /// <summary>For the host: the user tapped the box (it toggles, unless disabled).</summary>
        public void SendTapped()
        {
            if (IsEnabled)
            {
                IsChecked = IsChecked != true;
            }
        }
    }
}
