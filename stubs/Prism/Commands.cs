// Stand-in for the Prism library (not served by the package registry here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// CanExecuteChanged is raised on the synchronization context the command was created on (the UI thread), so
    /// a property changed on a worker thread still updates bound buttons safely.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly int _threadId = Thread.CurrentThread.ManagedThreadId;

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }
            if (_context != null && Thread.CurrentThread.ManagedThreadId != _threadId)
            {
                _context.Post(_ => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged whenever the owner of the property in () => Property reports it changed.
        /// </summary>
        protected void Observe<T>(Expression<Func<T>> propertyExpression)
        {
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            if (!(body is MemberExpression member) || member.Expression == null)
            {
                throw new ArgumentException("Expected an instance property, like () => Property.", nameof(propertyExpression));
            }
            var owner = member.Expression is ConstantExpression constant
                ? constant.Value
                : Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
            if (!(owner is INotifyPropertyChanged notifier))
            {
                throw new ArgumentException("The property's owner does not implement INotifyPropertyChanged.", nameof(propertyExpression));
            }
            var name = member.Member.Name;
            notifier.PropertyChanged += (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                {
                    RaiseCanExecuteChanged();
                }
            };
        }

        protected abstract void ExecuteCore(object parameter);
        protected abstract bool CanExecuteCore(object parameter);

        void ICommand.Execute(object parameter) => ExecuteCore(parameter);
        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Prism throws ArgumentNullException when canExecute is passed explicitly as null. This
        /// stub accepts null and reports the command as always executable.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public void Execute() => _execute();

        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        /// <summary>
        /// Observing the same property twice subscribes twice here, while Prism throws
        /// ArgumentException. Only a single-level () =&gt; Property works here, whereas Prism also
        /// follows chains like () =&gt; A.B.
        /// </summary>
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }

        protected override void ExecuteCore(object parameter) => Execute();
        protected override bool CanExecuteCore(object parameter) => CanExecute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        /// <summary>
        /// Prism rejects a value-type T that is not Nullable. This stub accepts it and passes
        /// default(T) for a null parameter.
        /// </summary>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public void Execute(T parameter) => _execute(parameter);

        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) ?? true;

        public DelegateCommand<T> ObservesProperty<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }

        protected override void ExecuteCore(object parameter) => Execute(Cast(parameter));
        protected override bool CanExecuteCore(object parameter) => CanExecute(Cast(parameter));

        private static T Cast(object parameter) => parameter == null ? default(T) : (T)parameter;
    }

    /// <summary>
    /// Runs every registered command in registration order; it can execute when all of them can (or none is
    /// registered).
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Registering the same command twice is allowed here and makes it run twice, while Prism
        /// throws.
        /// </summary>
        public void RegisterCommand(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            lock (_commands)
            {
                _commands.Add(command);
            }
            command.CanExecuteChanged += (s, e) => RaiseCanExecuteChanged();
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// With no commands registered this gives true, while Prism's CompositeCommand gives false.
        /// </summary>
        public bool CanExecute(object parameter) => Snapshot().All(c => c.CanExecute(parameter));

        public void Execute(object parameter)
        {
            foreach (var command in Snapshot())
            {
                command.Execute(parameter);
            }
        }

        private ICommand[] Snapshot()
        {
            lock (_commands)
            {
                return _commands.ToArray();
            }
        }

        private void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
