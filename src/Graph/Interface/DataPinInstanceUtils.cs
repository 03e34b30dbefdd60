/*
 * Pin types for a node graph: typed data sinks and sources, a resizable group of sinks, a sink
 * that collects many sources, and event pins. A data sink reads through a swappable provider. That
 * provider is its own user value while unlinked, the source itself when it already yields T, or a
 * converter-backed provider otherwise. On disconnect the sink falls back to a default or to the
 * last linked value. Source pins only count their links and hold a value their node writes. Event
 * sinks read a linked source's State, and collector pins keep lists of sources and raise events as
 * they come and go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.API;

namespace SeldaVik.Graph.Interface
{
	/// <summary>
	/// Reads straight through to a source of the same type on every access, so no conversion step
	/// sits between sink and source.
	/// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class SameDataValueProvider<T> : SeldaVik.API.ISinkDataProvider<T>
	{
		private readonly SeldaVik.Core.IDataSource<T> pin;
		
		public SameDataValueProvider(SeldaVik.Core.IDataSource<T> pin)
		{
			this.pin = pin;
		}

		public T Value
		{
			get
			{
				return pin.Value;
			}
		}

	}

	/// <summary>
	/// Base for typed data sinks. Value comes from an appended controller if there is one,
	/// otherwise from the current provider. The provider starts as the user value, is replaced on
	/// Connect and restored on Disconnect. The first flag and lastFrameValue support the per-frame
	/// IsChanged check.
	/// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public abstract class AbstractGenericSinkPin<T> : SeldaVik.Core.IDataSink<T>, SeldaVik.Runtime.Graph.IDataSinkPinInstance, SeldaVik.Core.IChangedChecker
	{
		private string name;
		
		protected SeldaVik.API.ISinkDataProvider<T> provider;
		
		protected SeldaVik.Runtime.Graph.IDataPinInstance source;

		private SeldaVik.Core.ITypeConverter converter;
		
		private DefaultValueProvided<T> defaultValueProvider;
		
		private UserValueProvided<T> userValueProvider;

		private SeldaVik.Core.IDataSource<T> externalControllerSource;
		
		private Func<T, T, bool> compareDelegate;
		
		/// <summary>
		/// Stays true until SaveValue runs once, so IsChanged reports a change on the very first
		/// frame, before any earlier value exists.
		/// </summary>
		private bool first;
		
		/// <summary>
		/// Created lazily by the first SaveValue and then overwritten in place; IsChanged compares
		/// against it.
		/// </summary>
		private UserValueProvided<T> lastFrameValue;
		
		public abstract bool CanConnect(SeldaVik.Runtime.Graph.IDataPinInstance otherpin, bool replace);

		public event EventHandler Renamed;
		
		public event EventHandler Connected;
		
		public event EventHandler Disconnected;

		/// <summary>
		/// While set, the controller's value replaces whatever the provider would return, linked or
		/// not; RemoveController returns to normal reading.
		/// </summary>
		public void AppendController(SeldaVik.Core.IDataSource<T> dataSource)
		{
			this.externalControllerSource = dataSource;
		}
		
		public void RemoveController()
		{
			this.externalControllerSource = null;
		}

		public AbstractGenericSinkPin()
		{
			this.provider = new NullValueProvider<T>();
			this.defaultValueProvider = new DefaultValueProvided<T>(default(T));
			this.userValueProvider = new UserValueProvided<T>(default(T));
			this.first = true;
			// An unlinked sink reads its user value, which holds default(T) until SetDefault or
			// SetUserValue changes it.
			this.provider = this.userValueProvider;
		}

		public SeldaVik.Core.IDataSource<T> UserEditableSource
		{
			get
			{
				return this.userValueProvider;
			}
		}

		public object Tag
		{
			get;
			set;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if (this.name != value)
				{
					this.name = value;
					if (this.Renamed != null) this.Renamed(this, EventArgs.Empty);
				}
			}
		}

		public ITypeConverter GetConverter(object instance)
		{
			return this.converter;
		}

		public virtual void Connect(SeldaVik.Runtime.Graph.IDataPinInstance otherpin)
		{
			// A sink holds one source at most, so replacing a link needs a Disconnect first even
			// when CanConnect allowed a replace.
			if (this.IsConnected) throw new InvalidOperationException("This pin is already connected");
			this.source = otherpin;
			// A source that already produces T is read directly and no converter is kept. Any
			// other source gets a registry converter from its DataType to T, and must be an
			// IDataSourcePinInstance or the cast below throws.
			var otherwithvalue = otherpin as SeldaVik.Core.IDataSource<T>;
			if (otherwithvalue != null)
			{
				this.provider = new SameDataValueProvider<T>(otherwithvalue);
				this.converter = null;
			}
			else
			{
				this.converter = SeldaVik.Runtime.TypeConverterRegistry.Registry.GetConverter(otherpin.DataType, typeof(T));
				this.provider = new ConverterValueProvider<T>((SeldaVik.Runtime.Graph.IDataSourcePinInstance)otherpin, this.converter);
			}
			// Raised after provider and converter are set, so handlers can already read the new
			// linked value.
			if (this.Connected != null) this.Connected(this, EventArgs.Empty);
		}

		public virtual void Disconnect(SeldaVik.Runtime.Graph.IDataPinInstance otherpin)
		{
            // Picks what the sink reads once the link is gone. Reference types switch to the
            // default value and leave the user value alone. Value types copy the last linked value
            // into the user value, so the sink keeps reporting what it had while connected. If
            // reading that value throws, the sink reads the null provider instead.
            if (this.source != null)
            {

                if (typeof(T).IsClassOrInterface())
                {
                    if (this.defaultValueProvider != null)
                    {
                        this.provider = this.defaultValueProvider;
                    }
                    else
                    {
                        this.provider = new NullValueProvider<T>();
                    }
                }
                else
                {
                    try
                    {
                        this.userValueProvider.Value = this.provider.Value;
                        this.provider = this.userValueProvider;
                    }
                    catch
                    {
                        this.provider = new NullValueProvider<T>();
                    }
                }
            }
			// A disposable converter is released together with the link; the next Connect looks a
			// converter up again.
			if (this.converter != null)
			{
				if (this.converter is IDisposable) ((IDisposable)converter).Dispose();
				this.converter = null;
			}
			this.source = null;
			// Raised after source is cleared, so handlers already see IsConnected as false.
			if (this.Disconnected != null) this.Disconnected(this, System.EventArgs.Empty);
		}

		public SeldaVik.Runtime.Graph.PinDirection Direction
		{
			get
			{
				return SeldaVik.Runtime.Graph.PinDirection.Sink;
			}
		}

		public virtual T Value
		{
			get
			{
				if (this.externalControllerSource == null)
				{
					return this.provider.Value;
				}
				else return this.externalControllerSource.Value;
			}
		}
		
		/// <summary>
		/// Value types copy the default into the user value. Cloneable references store a clone, so
		/// edits to the user value leave the default intact, and a null default leaves the user
		/// value unchanged. Any other reference type shares the same instance between default and
		/// user value. The user value becomes active only while no link exists.
		/// </summary>
		public void SetDefault(T value)
		{
			this.defaultValueProvider = new DefaultValueProvided<T>(value);
			if (typeof(T).IsValueType)
			{
				this.userValueProvider.Value = this.defaultValueProvider.Value;
			}
			else if (typeof(ICloneable).IsAssignableFrom(typeof(T))) 
			{
				if (this.defaultValueProvider.Value != null)
				{
					object newValue = ((ICloneable)this.defaultValueProvider.Value).Clone();
					this.userValueProvider.Value = (T)newValue;
				}
			}
			else
			{
				this.userValueProvider.Value = value;	
			}
			if (!this.IsConnected)
			{
				this.provider = this.userValueProvider;
			}
		}

		public void SetUserValue(object rawValue)
		{
			// Throws InvalidCastException for a value of another type, and NullReferenceException
			// when null is unboxed to a value-type T.
			this.userValueProvider.Value = (T)rawValue;
		}

		public object RawValue
		{
			get
			{
				return this.Value;
			}
		}

		public bool IsConnected
		{
			get
			{
				return this.source != null;
			}
		}

		public Type DataType
		{
			get
			{
				return typeof(T);
			}
		}

		/// <summary>
		/// Returns an undo action that writes back the user value in place before the reset.
		/// </summary>
		public Action ResetUserData()
		{
			// Only the stored user value changes and providers stay as they are, so a linked sink
			// keeps reading its source.
			var oldValue = this.userValueProvider.Value;
			this.userValueProvider.Value = this.defaultValueProvider.Value;
			return () => { this.userValueProvider.Value = oldValue; };
		}

		private Func<T, T, bool> CompareDelegate
		{
			get
            {
                // Built once on first use by binding SpreadUtilities.CompareValue to T's first
                // generic argument; for Spread<float> that is CompareValue<float>. Only the
                // Spread<> branches read it. For a non-generic T, GetGenericArguments() is empty
                // and the index would throw.
                if (this.compareDelegate == null) this.compareDelegate = (Func<T, T, bool>)Delegate.CreateDelegate(typeof(Func<T, T, bool>), typeof(SeldaVik.Core.Collections.SpreadUtilities).GetMethod("CompareValue", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).MakeGenericMethod(typeof(T).GetGenericArguments()[0]));
				return compareDelegate;
			}
		}

		public bool IsModified
		{
			get
			{
				// A linked sink never counts as modified. Value types compare against the default
				// with Equals, Spread<> values use CompareDelegate, and every other reference type
				// reports false.
				if (this.IsConnected) return false;
				if (typeof(T).IsValueType)
				{
					T value = this.provider.Value;
					return !value.Equals(this.defaultValueProvider.Value);
				}
				else
				{
					if (typeof(T).IsGenericType)
					{
						if (typeof(T).GetGenericTypeDefinition() == typeof(SeldaVik.Core.Collections.Spread<>))
						{
							return !CompareDelegate(this.provider.Value, this.defaultValueProvider.Value);
						}
					}
				}
				return false;
			}
		}
		public void SaveValue()
		{
			// Reads the provider, not an appended controller, so a controller-supplied value is
			// not what gets recorded.
			this.first = false;
            if (this.lastFrameValue == null)
            {
                lastFrameValue = new UserValueProvided<T>(this.provider.Value);
            }
            else
            {
                this.lastFrameValue.Value = this.provider.Value;
            }
		}
		
		public bool IsChanged
		{
			get
			{
				// Always true before the first SaveValue. After that, value types compare with
				// Equals and Spread<> values with CompareDelegate against the saved value. Every
				// other reference type counts as changed on every call.
				if (this.first) return true;
				if (typeof(T).IsValueType)
				{
					T value = this.provider.Value;
					return !value.Equals(this.lastFrameValue.Value);
				}
				else
				{
					if (typeof(T).IsGenericType)
					{
						if (typeof(T).GetGenericTypeDefinition() == typeof(SeldaVik.Core.Collections.Spread<>))
						{
							return !CompareDelegate(this.provider.Value, this.lastFrameValue.Value);
						}
					}
				}
				return true;
			}
		}
	}
	
	/// <summary>
	/// Base for typed data sources: Value is a plain stored property the owning node writes, and
	/// the only link state kept is a count of connections.
	/// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public abstract class AbstractGenericSourcePin<T> : SeldaVik.Core.IDataSource<T>, SeldaVik.Runtime.Graph.IDataSourcePinInstance
	{
		private string name;
		private int connectioncount;
		
		public abstract bool CanConnect(SeldaVik.Runtime.Graph.IDataPinInstance otherpin, bool replace);

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if (this.name != value)
				{
					this.name = value;
					if (this.Renamed != null) this.Renamed(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Renamed;


		public void Connect(SeldaVik.Runtime.Graph.IDataPinInstance otherpin)
		{
			// Connect and Disconnect must come in pairs, since IsConnected is true only while the
			// count stays above zero.
			this.connectioncount++;
		}

		public void Disconnect(SeldaVik.Runtime.Graph.IDataPinInstance otherpin)
		{
			this.connectioncount--;
		}

		public SeldaVik.Runtime.Graph.PinDirection Direction
		{
			get
			{
				return SeldaVik.Runtime.Graph.PinDirection.Source;
			}
		}

		public T Value
		{
			get;set;
		}
		
		public object RawValue
		{
			get
			{
				return this.Value;
			}
			set
			{
				// Throws InvalidCastException for a mismatched type, and NullReferenceException
				// when null is unboxed to a value-type T.
				this.Value = (T)value;
			}
		}

		public bool IsConnected
		{
			get
			{
				return this.connectioncount > 0;
			}
		}

		public Type DataType
		{
			get
			{
				return typeof(T);
			}
		}
		
		public object Tag {
			get;
			set;
		}
	}

	/// <summary>
	/// Sink pins made through the pin factory and sized by an integer parameter named "&lt;name&gt;
	/// Count". The parameter starts at 2, has SetLimit(2, 1024) applied and is passed to
	/// MarkPlusMinus. Changing it adds or deletes pins at the end, and Value gathers every pin's
	/// value into one reused array.
	/// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class DataSinkInputGroup<T>
	{
		private SeldaVik.Runtime.Graph.IDataPinFactory pinFactory;
		
		private SeldaVik.API.INodeParameter<int> inputCount;
		
		private List<IDataSink<T>> inputPins;
		
		private readonly string name;
		
		private readonly T defaultValue;

		private readonly bool useDefaultValue;
		
		/// <summary>
		/// Resize keeps this array's length equal to the pin count, so Value allocates nothing per
		/// call.
		/// </summary>
		private T[] values;

		public int ElementCount
		{
			get
			{
				return this.inputCount.Value;
			}
		}
        public IDataSink<T> GetSink(int index)
        {
            return this.inputPins[index];
        }
		/// <summary>
		/// Callers get the same shared array each time, and the next read overwrites it, so copy it
		/// to keep a snapshot.
		/// </summary>
		public T[] Value
		{
			get
			{
				for(int i = 0; i < this.inputPins.Count; i++)
				{
					this.values[i] = this.inputPins[i].Value;
				}
				return this.values;
			}
		}

		public DataSinkInputGroup(SeldaVik.API.INodeContainer container, SeldaVik.Runtime.Graph.IDataPinFactory pinFactory, T defaultValue, string name)
		{
			this.inputPins = new List<IDataSink<T>>();
			this.values = new T[0];
			this.pinFactory = pinFactory;
            // parameter
            this.name = name;
            this.defaultValue = defaultValue;
            this.useDefaultValue = true;
            // The count parameter exists before any pin; Resize(2) then builds the first two pins,
            // for example "Color 1" and "Color 2" for the name "Color".
            this.inputCount = container.CreateParameter<int>(name + " Count", 2).SetLimit<int>(2, 1024);
            this.inputCount.ValueChanged += HandleValueChanged;
            this.Resize(2);
            container.MarkPlusMinus(this.inputCount);
		}

		public DataSinkInputGroup(SeldaVik.API.INodeContainer container, SeldaVik.Runtime.Graph.IDataPinFactory pinFactory, string name)
		{
			this.inputPins = new List<IDataSink<T>>();
			this.values = new T[0];
			this.pinFactory = pinFactory;
			this.name = name;
			this.useDefaultValue = false;
            // This overload sets no default value, so Resize uses the factory overload without
            // one.
            this.inputCount = container.CreateParameter<int>(name + " Count", 2).SetLimit<int>(2, 1024);
            this.inputCount.ValueChanged += HandleValueChanged;
            this.Resize(2);
            container.MarkPlusMinus(this.inputCount);
		}

		private void HandleValueChanged(object sender, EventArgs e)
		{
			this.Resize(this.inputCount.Value);
		}

		/// <summary>
		/// Grows by appending pins numbered from the current count plus one; going from 2 to 4 adds
		/// "&lt;name&gt; 3" and "&lt;name&gt; 4". Shrinks by deleting pins from the end, so
		/// lower-numbered pins and their links stay in place. An equal count returns early without
		/// touching the values array.
		/// </summary>
		private void Resize(int newvalue)
		{
			if (newvalue == this.inputPins.Count)
			{
				return;
			}
			else if (newvalue > this.inputPins.Count)
			{
				for(int i = this.inputPins.Count; i < newvalue; i++)
				{
                    var newname = i + 1;
					if (this.useDefaultValue)
					{
                        var z = this.pinFactory.CreateDataSink<T>(this.name + " " + newname.ToString(), this.defaultValue, 0);
						this.inputPins.Add(z);
					}
					else
					{
                        var z = this.pinFactory.CreateDataSink<T>(this.name + " " + newname.ToString(), 0);
						this.inputPins.Add(z);
					}
				}
			}
			else
			{
				while (newvalue != this.inputPins.Count)
				{
					var pinToRemove = this.inputPins[this.inputPins.Count - 1];
					this.pinFactory.Delete(pinToRemove);
					this.inputPins.RemoveAt(this.inputPins.Count - 1);
				}
				
			}
			// Keeps existing entries up to the new length and adds default(T) slots, which Value
			// fills on its next read.
			Array.Resize<T>(ref this.values, this.inputPins.Count);
		}
	}

	/// <summary>
	/// Refuses a second link unless replace is set, and refuses sink pins. Any IDataSource&lt;T&gt;
	/// is accepted; for other sources the converter registry decides whether their type converts to
	/// T.
	/// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class DataSinkPin<T> : AbstractGenericSinkPin<T>
	{
		public override bool CanConnect(SeldaVik.Runtime.Graph.IDataPinInstance otherpin, bool replace)
		{
			if (this.source != null && !replace) return false;
			var otherdata = otherpin as SeldaVik.Core.IDataSource<T>;
			if (otherpin.Direction == SeldaVik.Runtime.Graph.PinDirection.Sink) return false;
			if (otherdata != null) return true;
			return SeldaVik.Runtime.TypeConverterRegistry.Registry.CanConvert(otherpin.DataType, typeof(T));
		}
	}
	
	/// <summary>
	/// Accepts any IDataSink&lt;T&gt; before checking direction. For other pins it rejects sources
	/// and asks the registry whether T converts to the sink's type; no limit on the number of links
	/// is kept.
	/// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class DataSourcePin<T> : AbstractGenericSourcePin<T>
	{
		public override bool CanConnect(SeldaVik.Runtime.Graph.IDataPinInstance otherpin, bool replace)
		{
			var otherdata = otherpin as SeldaVik.Core.IDataSink<T>;
			if (otherdata != null) return true;
			if (otherpin.Direction == SeldaVik.Runtime.Graph.PinDirection.Source) return false;
			return SeldaVik.Runtime.TypeConverterRegistry.Registry.CanConvert(typeof(T), otherpin.DataType);
		}
	}

    /// <summary>
    /// Event sink that links to a single EventSourcePin&lt;T&gt; and hands that source's State to
    /// the OnConnect and OnDisconnect handlers.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisible(false)]
	public class EventSinkPin<T> : SeldaVik.Runtime.Graph.IEventSinkPin<T>
	{
		protected EventSourcePin<T> source;

		public string Name
		{
			get;set;
		}

        public object Tag
        {
            get;
            set;
        }

		public bool CanConnect(SeldaVik.Runtime.Graph.IEventPinInstance otherpin, bool replace)
		{
			// Only an EventSourcePin<T> of the same T is accepted, and only while no source is
			// held; replace is not consulted.
			if (otherpin is EventSourcePin<T>) return this.source == null;
			return false;
		}

        public string TypeName
        {
            get
            {
                return typeof(T).FullName;
            }
        }


        public void Connect(SeldaVik.Runtime.Graph.IEventPinInstance otherpin)
		{
			// The cast throws for any other pin type, so the pin must have passed CanConnect.
			this.source = (EventSourcePin<T>)otherpin;
            if (this.OnConnect != null) OnConnect(this.source.State);
		}

		public void Disconnect(SeldaVik.Runtime.Graph.IEventPinInstance otherpin)
		{
		    // With a handler attached, a linked source is required, because its State is read
		    // before the reference is cleared.
		    if (this.OnDisconnect != null) OnDisconnect(this.source.State);
		    this.source = null;
		}

		public SeldaVik.Runtime.Graph.PinDirection Direction
		{
			get
			{
				return SeldaVik.Runtime.Graph.PinDirection.Sink;
			}
		}

		public bool IsConnected
		{
			get
			{
				return this.source != null;
			}
		}

		public event SeldaVik.Runtime.Graph.EventPinConnectionDelegate<T> OnConnect;
        public event SeldaVik.Runtime.Graph.EventPinConnectionDelegate<T> OnDisconnect;




        public Type InnerType
        {
            get
            {
                return typeof(T);
            }
        }
    }


    /// <summary>
    /// Sink that accepts any number of distinct non-sink event pins, each at most once, and reports
    /// each attach and detach to its handlers. InnerType reports the collector's own type instead
    /// of a payload type.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class EventCollectorPin : SeldaVik.Runtime.Graph.IEventCollectorPin
    {
        protected List<IEventPinInstance> sources = new List<IEventPinInstance>();

        public string Name
        {
            get;
            set;
        }

        public object Tag
        {
            get;
            set;
        }

        public event EventPinCollectorDelegate OnConnect;

        public event EventPinCollectorDelegate OnDisconnect;

        public bool CanConnect(IEventPinInstance otherpin, bool replace)
        {
            if (otherpin.Direction == PinDirection.Sink) return false;
            return !this.sources.Contains(otherpin);
        }

        public string TypeName
        {
            get
            {
                return "EventCollector";
            }
        }

        public void Connect(IEventPinInstance otherpin)
        {
            this.sources.Add(otherpin);
            if (this.OnConnect != null) this.OnConnect(otherpin);
        }

        public void Disconnect(IEventPinInstance otherpin)
        {
            this.sources.Remove(otherpin);
            if (this.OnDisconnect != null) this.OnDisconnect(otherpin);
        }

        public PinDirection Direction
        {
            get { return PinDirection.Sink; }
        }

        public bool IsConnected
        {
            get { return this.sources.Count > 0; }
        }

        public Type InnerType
        {
            get { return this.GetType(); }
        }
    }

	/// <summary>
	/// Event source holding a State of T set by its node. It counts links and accepts event sinks
	/// of the same T, event collectors and multi-sinks.
	/// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class EventSourcePin<T> : SeldaVik.Runtime.Graph.IEventSourcePin<T>
	{
		private int connectioncount;

		public string Name
		{
			get;set;
		}
		
		public object Tag
        {
            get;
            set;
        }

        public T State
        {
            get;
            protected set;
        }

        public object RawState
        {
            get
            {
                return this.State;
            }
        }

        public void SetState(T state)
        {
            this.State = state;
        }

        public bool CanConnect(IEventPinInstance otherpin, bool replace)
        {
            if (otherpin is IEventSinkPin<T> == false && otherpin is IEventCollectorPin == false && otherpin is IEventMultiSinkPin == false) return false;
            return true;
        }
		
        public string TypeName
        {
            get
            {
                return typeof(T).FullName;
            }
        }

		public void Connect(SeldaVik.Runtime.Graph.IEventPinInstance otherpin)
		{
		    this.connectioncount++;
		}

		public void Disconnect(SeldaVik.Runtime.Graph.IEventPinInstance otherpin)
		{
		    this.connectioncount--;
		}

		public SeldaVik.Runtime.Graph.PinDirection Direction
		{
			get
			{
				return SeldaVik.Runtime.Graph.PinDirection.Source;
			}
		}

		public bool IsConnected
		{
			get
			{
				return this.connectioncount > 0;
			}
		}
        public Type InnerType
        {
            get
            {
                return typeof(T);
            }
        }

        public void SetRawState(object raw)
        {
            // Throws InvalidCastException for a mismatched type, and NullReferenceException when
            // null is unboxed to a value-type T.
            this.State = (T)raw;
        }

    }

    /// <summary>
    /// Sink that takes many data sources at once. For each source pin it keeps a value provider and
    /// the converter used, with null when the source already yields T. The sources list keeps
    /// connection order, which Value and DataSources follow.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class GenericSinkCollectorPin<T> : SeldaVik.Core.IDataCollector<T>, SeldaVik.Runtime.Graph.ISinkCollector
    {
        private Dictionary<IDataPinInstance, ITypeConverter> sourcesConverters = new Dictionary<IDataPinInstance, ITypeConverter>();

        private List<IDataPinInstance> sources = new List<IDataPinInstance>();

        private Dictionary<IDataPinInstance, SeldaVik.API.ISinkDataProvider<T>> providers = new Dictionary<IDataPinInstance, SeldaVik.API.ISinkDataProvider<T>>();

        public string Name
        {
            get;set;
        }

        public ITypeConverter GetConverter(object instance)
        {
            return sourcesConverters[(IDataPinInstance)instance];
        }

        public bool CanConnect(IDataPinInstance otherpin, bool replace)
        {
            // The same source can't be linked twice, since both dictionaries are keyed by the
            // source pin.
            if (this.sources.Contains(otherpin)) return false;

            // The quick accept path only recognizes DataSourcePin<T>; any other source falls
            // through to the registry check.
            var otherdata = otherpin as DataSourcePin<T>;
            if (otherpin.Direction == PinDirection.Sink) return false;
            if (otherdata != null) return true;
            return TypeConverterRegistry.Registry.CanConvert(otherpin.DataType, typeof(T));
        }

        public void Connect(IDataPinInstance otherpin)
        {
            this.sources.Add(otherpin);
            // An IDataSource<T> is read directly. Otherwise a registry converter feeds a
            // converting provider, which needs the source to be an IDataSourcePinInstance.
            bool success = false;
            try
            {
                if (otherpin is SeldaVik.Core.IDataSource<T> && (SeldaVik.Core.IDataSource<T>)otherpin != null) 
                {
                    this.providers.Add(otherpin, new SameDataValueProvider<T>((SeldaVik.Core.IDataSource<T>)otherpin));
                    this.sourcesConverters.Add(otherpin, null);
                    success = true;
                }
            }
            catch
            {
                //do nothing
            }
            if (!success)
            {
                var converter = SeldaVik.Runtime.TypeConverterRegistry.Registry.GetConverter(otherpin.DataType, typeof(T));
                this.providers.Add(otherpin, new ConverterValueProvider<T>((SeldaVik.Runtime.Graph.IDataSourcePinInstance)otherpin, converter));
			    this.sourcesConverters.Add(otherpin, converter);
            }
            // Raised once the provider is stored, so handlers can already read this source's value
            // through GetItemFromSource.
            if (SourceAttached != null) SourceAttached(this, new SeldaVik.Core.GenericEventArgs<object>(otherpin));
        }

        public void Disconnect(IDataPinInstance otherpin)
        {
            // Pins that were never linked are ignored. SourceDetaching fires before anything is
            // removed, so handlers can still read the departing source's value.
            if (this.sources.Contains(otherpin))
            {
                if (this.SourceDetaching != null)
                {
                    this.SourceDetaching(this, new SeldaVik.Core.GenericEventArgs<object>(otherpin));
                }
                this.sources.Remove(otherpin);

                var converter = this.sourcesConverters[otherpin];
                if (converter != null && converter is IDisposable)
                {
                    ((IDisposable)converter).Dispose();
                }
                this.sourcesConverters.Remove(otherpin);
                this.providers.Remove(otherpin);
            }
        }

        public PinDirection Direction
        {
            get { return PinDirection.Sink; }
        }


		/// <summary>
		/// Reused buffer: each read of Value clears and refills it, so a returned list is only
		/// valid until the next read.
		/// </summary>
		private List<T> values = new List<T>();
		
        public IReadOnlyList<T> Value
        {
            get
            {
				values.Clear();
                for (int i = 0; i < this.sources.Count; i++)
                {
                    // Order follows sources, that is connection order. Linking A then B and then
                    // disconnecting A leaves Value holding only B's value.
                    values.Add(this.providers[this.sources[i]].Value);
                }
				return values;
            }
        }

        public IReadOnlyList<object> DataSources
        {
            get
            {
                return this.sources;
            }
        }

        /// <summary>
        /// Matches the source by reference and returns default(T) when other is not a linked
        /// source.
        /// </summary>
        public T GetItemFromSource(object other)
        {
            for (int i = 0; i < this.sources.Count; i++)
            {
                if (this.sources[i] == other)
                {
                    return this.providers[this.sources[i]].Value;
                }
            }
            return default(T);
        }

        public void SetUserValue(object rawValue)
        {
            //disable this.
        }

        public void AppendController<T1>(IDataSource<T1> dataSource)
        {
            //disable this.
        }

        public object RawValue
        {
            get { return this.Value; }
        }

        public bool IsConnected
        {
            get { return this.sources.Count > 0; }
        }
        
        public event EventHandler<SeldaVik.Core.GenericEventArgs<object>> SourceAttached;
        
        public event EventHandler<SeldaVik.Core.GenericEventArgs<object>> SourceDetaching;

        public Type DataType
        {
            get { return typeof(T); }
        }

        public object Tag
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Multi-sink for event sources whose payload type was registered with RegisterType. It holds
    /// at most one source per payload type and looks sources up by InnerType in HasState and
    /// GetState.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class RestrictedEventCollectorPin : IEventMultiSinkPin
    {
        private List<Type> allowedtypes = new List<Type>();
        protected List<IEventSourcePin> sources = new List<IEventSourcePin>();
        private List<Type> connectedtypes = new List<Type>();
        
        public string Name
        {
            get;set;
        }

        public bool CanConnect(IEventPinInstance otherpin, bool replace)
        {
            if (otherpin.Direction == PinDirection.Sink) return false;
            // Any non-sink pin must be an IEventSourcePin or the cast throws. With no registered
            // types, nothing can connect.
            var otherevent = (IEventSourcePin)otherpin;
            if (!allowedtypes.Contains(otherevent.InnerType)) return false;
            return !connectedtypes.Contains(otherevent.InnerType);
        }

        public string TypeName
        {
            get
            {
                return "EventCollector";
            }
        }

        public void Connect(IEventPinInstance otherpin)
        {
            var otherevent = (IEventSourcePin)otherpin;
            // connectedtypes mirrors sources by InnerType, and CanConnect uses it to keep one
            // source per payload type.
            this.connectedtypes.Add(otherevent.InnerType);
            this.sources.Add(otherevent);
            if (this.StateConnected != null) this.StateConnected(otherpin);
        }

        public void Disconnect(IEventPinInstance otherpin)
        {
            var otherevent = (IEventSourcePin)otherpin;
            this.connectedtypes.Remove(otherevent.InnerType);
            this.sources.Remove(otherevent);
            if (this.StateDisconnected != null) this.StateDisconnected(otherpin);
        }

        public PinDirection Direction
        {
            get { return PinDirection.Sink; }
        }

        public bool IsConnected
        {
            get { return this.sources.Count > 0; }
        }
        
        public object Tag
        {
            get;
            set;
        }

        public bool HasAllowedTypes
        {
            get { return allowedtypes.Count > 0; }
        }

        public void RegisterType<T>()
        {
            this.allowedtypes.Add(typeof(T));
        }

        /// <summary>
        /// True only when a source of exactly type T is linked and its RawState is not null.
        /// </summary>
        public bool HasState<T>()
        {
            if (this.connectedtypes.Contains(typeof(T)))
            {
                foreach (var item in this.sources)
                {
                    if (item.InnerType == typeof(T))
                    {
                        return item.RawState != null;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns default(T) when no source of type T is linked; a null RawState unboxed to a
        /// value-type T throws.
        /// </summary>
        public T GetState<T>()
        {
            foreach (var item in this.sources)
            {
                if (item.InnerType == typeof(T))
                {
                    return (T)item.RawState;
                }
            }
            return default(T);
        }

        public event EventPinCollectorDelegate StateConnected;

        public event EventPinCollectorDelegate StateDisconnected;

        public Type InnerType
        {
            get { return this.GetType(); }
        }
    }

}
