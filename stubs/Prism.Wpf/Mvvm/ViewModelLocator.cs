// Small working replacement for Prism: AutoWireViewModel="True" on a view X.Views.Y sets its
// DataContext to X.ViewModels.YModel, created by the container (so its constructor parameters
// are resolved).
using System;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator),
                new PropertyMetadata(false, AutoWireViewModelChanged));

        public static void SetAutoWireViewModel(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoWireViewModelProperty, value);
        }

        private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                return;
            }
            Type viewType = d.GetType();
            Type viewModelType = viewType.Assembly.GetType(viewType.FullName.Replace(".Views.", ".ViewModels.") + "Model");
            if (viewModelType != null)
            {
                ((FrameworkElement)d).DataContext = ContainerLocator.Container.Resolve(viewModelType);
            }
        }
    }
}
