// Small working replacement for Prism's DelegateCommand (Prism.Commands), written from BRAVEBEX.Maps' callers.
// CanExecute is only asked again after RaiseCanExecuteChanged or a change along an observed property chain;
// CanExecuteChanged is posted to the synchronization context the command was built on.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;

namespace Prism.Commands
{
	public abstract class DelegateCommandBase : ICommand
	{
		private readonly SynchronizationContext? _context = SynchronizationContext.Current;
		private readonly List<PropertyChainObserver> _observers = new();

		public event EventHandler? CanExecuteChanged;

		public abstract bool CanExecute(object? parameter);
		public abstract void Execute(object? parameter);

		public void RaiseCanExecuteChanged()
		{
			var handler = CanExecuteChanged;
			if (handler == null)
				return;
			if (_context != null && _context != SynchronizationContext.Current)
				_context.Post(_ => handler(this, EventArgs.Empty), null);
			else
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// The same property may be observed twice, which then raises CanExecuteChanged twice per
		/// change; Prism throws an ArgumentException for a property that is already observed.
		/// </summary>
		protected void Observe(LambdaExpression propertyExpression)
		{
			_observers.Add(new PropertyChainObserver(propertyExpression, RaiseCanExecuteChanged));
		}
	}

	public class DelegateCommand : DelegateCommandBase
	{
		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
		{
		}

		public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
		{
			_execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
			_canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
		}

		public override bool CanExecute(object? parameter) => _canExecute();
		public override void Execute(object? parameter) => _execute();

		public DelegateCommand ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
		{
			Observe(propertyExpression);
			return this;
		}
	}

	public class DelegateCommand<T> : DelegateCommandBase
	{
		private readonly Action<T> _execute;
		private readonly Func<T, bool> _canExecute;

		public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true)
		{
		}

		/// <summary>
		/// Any T is accepted; Prism's DelegateCommand&lt;T&gt; throws InvalidCastException here
		/// when T is a value type that is not Nullable.
		/// </summary>
		public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
		{
			_execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
			_canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
		}

		public override bool CanExecute(object? parameter) => _canExecute((T)parameter!);
		public override void Execute(object? parameter) => _execute((T)parameter!);

		public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
		{
			Observe(propertyExpression);
			return this;
		}
	}

	// Listens to every object along a chain such as () => ExportModel.EstTileCount; when a link changes,
	// the listeners further down move to the new objects, and the callback runs.
	internal sealed class PropertyChainObserver
	{
		private readonly List<MemberInfo> _members = new();
		private readonly INotifyPropertyChanged?[] _sources;
		private readonly PropertyChangedEventHandler[] _handlers;
		private readonly Action _changed;

		public PropertyChainObserver(LambdaExpression expression, Action changed)
		{
			var e = expression.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : expression.Body;
			while (e is MemberExpression member)
			{
				_members.Insert(0, member.Member);
				e = member.Expression;
			}
			if (_members.Count == 0 || e is not ConstantExpression root)
				throw new ArgumentException("The expression must be a property chain such as () => Model.Property.", nameof(expression));

			_changed = changed;
			_sources = new INotifyPropertyChanged?[_members.Count];
			_handlers = new PropertyChangedEventHandler[_members.Count];
			for (int i = 0; i < _members.Count; i++)
			{
				int level = i;
				_handlers[i] = (sender, args) =>
				{
					if (!string.IsNullOrEmpty(args.PropertyName) && args.PropertyName != _members[level].Name)
						return;
					Listen(level + 1, ValueOf(_members[level], sender));
					_changed();
				};
			}
			Listen(0, root.Value);
		}

		private void Listen(int level, object? owner)
		{
			for (int i = level; i < _members.Count; i++)
			{
				if (_sources[i] != null)
					_sources[i]!.PropertyChanged -= _handlers[i];
				_sources[i] = owner as INotifyPropertyChanged;
				if (_sources[i] != null)
					_sources[i]!.PropertyChanged += _handlers[i];
				owner = ValueOf(_members[i], owner);
			}
		}

		private static object? ValueOf(MemberInfo member, object? owner) => owner == null ? null : member switch
		{
			PropertyInfo property => property.GetValue(owner),
			FieldInfo field => field.GetValue(owner),
			_ => null
		};
	}
}
