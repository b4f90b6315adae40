// Stand-in for the smaller Syncfusion controls: SfCircularProgressBar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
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
