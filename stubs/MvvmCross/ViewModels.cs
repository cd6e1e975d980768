/*
 * Stand-in for MvvmCross 5's view model core (MvvmCross.Core.ViewModels): property change
 * notification, commands, the application and its start, and navigation. Showing a view model
 * creates it through the IoC container, calls its Init with the values of the parameters object
 * matched by name, then Start(), and hands it to the presenter that the platform registered.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Init receives the parameter object's property values unchanged, each matched to the
    /// parameter of the same name and null where none matches, whereas MvvmCross carries navigation
    /// parameters as a bundle of strings and converts them back.
    /// </summary>
    public interface IMvxViewModel : INotifyPropertyChanged
    {
        void Start();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel
        {
            return ShowViewModel(typeof(TViewModel), parameterValuesObject);
        }

        protected bool ShowViewModel(Type viewModelType, object parameterValuesObject = null)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(viewModelType);
            var init = viewModelType.GetMethod("Init");
            if (init != null)
            {
                var values = parameterValuesObject?.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(parameterValuesObject));
                init.Invoke(viewModel, init.GetParameters()
                    .Select(p => values != null && values.TryGetValue(p.Name, out var value) ? value : null)
                    .ToArray());
            }
            viewModel.Start();
            Mvx.Resolve<IMvxViewPresenter>().Show(viewModel);
            return true;
        }
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public virtual void Start()
        {
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            Mvx.Resolve<IMvxViewPresenter>().Close(viewModel);
            return true;
        }
    }

    public class MvxCommand : ICommand
    {
        readonly Action m_execute;

        public MvxCommand(Action execute)
        {
            m_execute = execute;
        }

        /// <summary>
        /// In this stub a command can always execute and CanExecuteChanged keeps no handlers,
        /// whereas MvvmCross's commands accept a can-execute check and raise this event on request.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => m_execute();
    }

    public class MvxCommand<T> : ICommand
    {
        readonly Action<T> m_execute;

        public MvxCommand(Action<T> execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => m_execute((T)parameter);
    }

    public abstract class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart(IMvxAppStart appStart)
        {
            Mvx.RegisterSingleton(appStart);
        }
    }
}

namespace MvvmCross.Core.Views
{
    using MvvmCross.Core.ViewModels;

    /// <summary>The platform's views: it shows a view model, and closes it.</summary>
    public interface IMvxViewPresenter
    {
        void Show(IMvxViewModel viewModel);
        void Close(IMvxViewModel viewModel);
    }
}
