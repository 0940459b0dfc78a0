// Stand-in for the maker's property grid (Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector): connectors read and write one property of the edited objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector {
	/// <summary>Connects an editor to the values of one property of the edited objects.</summary>
	public interface IPropertyConnector {
		Type Type { get; }
		IEnumerable<object> Values { get; }
		object Value { get; set; }

		event EventHandler PropertyChanging;
		event EventHandler PropertyChanged;

		/// <summary>Tells the listeners that the value is about to change in place.</summary>
		void FirePropertyChanging();

		/// <summary>Tells the listeners that the value has changed.</summary>
		void FirePropertyChanged();
	}

	public interface IPropertyConnector<T> : IPropertyConnector {
		new IEnumerable<T> Values { get; }
		new T Value { get; set; }
	}

	/// <summary>Base of the connectors: <see cref="Value"/> is the first value, setting it writes all and fires the change.</summary>
	public abstract class PropertyConnectorBase<T> : IPropertyConnector<T> {
		public virtual Type Type => typeof(T);

		public abstract IEnumerable<T> Values { get; }

		public T Value {
			get => Values.FirstOrDefault();
			set {
				FirePropertyChanging();
				Write(value);
				FirePropertyChanged();
			}
		}

		protected abstract void Write(T value);

		IEnumerable<object> IPropertyConnector.Values => Values.Cast<object>();

		object IPropertyConnector.Value {
			get => Value;
			set => Value = (T)value;
		}

		public event EventHandler PropertyChanging;
		public event EventHandler PropertyChanged;

		public virtual void FirePropertyChanging() {
			PropertyChanging?.Invoke(this, EventArgs.Empty);
		}

		public virtual void FirePropertyChanged() {
			PropertyChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A value computed from the objects of a parent connector: the getter reads it, the setter writes it into them;
	/// changes are passed on to the parent.
	/// </summary>
	public class UniversalPropertyConnector<TValue, TModel> : PropertyConnectorBase<TValue> {
		private readonly Func<IPropertyConnector<TModel>, IEnumerable<TValue>> _Getter;
		private readonly Action<IPropertyConnector<TModel>, TValue> _Setter;
		private readonly IPropertyConnector<TModel> _Parent;

		public UniversalPropertyConnector(Func<IPropertyConnector<TModel>, IEnumerable<TValue>> getter, Action<IPropertyConnector<TModel>, TValue> setter, IPropertyConnector<TModel> parent) {
			_Getter = getter;
			_Setter = setter;
			_Parent = parent;
		}

		public override IEnumerable<TValue> Values => _Getter(_Parent);

		protected override void Write(TValue value) {
			_Setter(_Parent, value);
		}

		public override void FirePropertyChanging() {
			base.FirePropertyChanging();
			_Parent?.FirePropertyChanging();
		}

		public override void FirePropertyChanged() {
			base.FirePropertyChanged();
			_Parent?.FirePropertyChanged();
		}
	}

	/// <summary>Connects to one object itself; setting the value replaces it.</summary>
	public class ObjectWrapperPropertyConnector<T> : PropertyConnectorBase<T> {
		private T _Object;

		public ObjectWrapperPropertyConnector(T wrappedObject) {
			_Object = wrappedObject;
		}

		public override IEnumerable<T> Values => new[] { _Object };

		protected override void Write(T value) {
			_Object = value;
		}
	}

	/// <summary>Connects to a property (found by reflection) of one object.</summary>
	internal class ReflectionPropertyConnector<T> : PropertyConnectorBase<T> {
		private readonly object _Owner;
		private readonly PropertyInfo _Property;

		public ReflectionPropertyConnector(object owner, PropertyInfo property) {
			_Owner = owner;
			_Property = property;
		}

		public override IEnumerable<T> Values => new[] { (T)_Property.GetValue(_Owner) };

		protected override void Write(T value) {
			_Property.SetValue(_Owner, value);
		}

		/// <summary>Creates the connector for the property's type.</summary>
		public static IPropertyConnector Create(object owner, PropertyInfo property) {
			var type = typeof(ReflectionPropertyConnector<>).MakeGenericType(property.PropertyType);
			return (IPropertyConnector)Activator.CreateInstance(type, owner, property);
		}
	}
}
