/*
 * Holds a graph node's parameters and its node instance, and keeps the parameter list in step with
 * the parameters the node declares. Construct or ConstructWithInstance must run first, because
 * bulk updates call into the pin factory they store. A refresh runs as BeginBulkUpdate, then
 * CreateParameter calls that reclaim existing parameters by name and type, then EndBulkUpdate.
 * EndBulkUpdate drops every parameter not reclaimed in between, unless it was marked as a default.
 * Attached properties wrap live members through delegates, while created parameters store their
 * own values.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.API;

using SeldaVik.Runtime.Serialization;

using SeldaVik.Runtime.Graph.Model;

namespace SeldaVik.Runtime.Graph
{
	[ComVisible(false)]
	public abstract class AbstractNodeContainer<TPinFactory> : INodeContainer<TPinFactory>
		where TPinFactory : IPinFactory
	{
        /// <summary>
        /// Shared converter handed to the title and to attached properties; created parameters get
        /// their own converter instance instead.
        /// </summary>
        StringParameterConverter sConv = new StringParameterConverter();

                private NodeInstanceCreationArguments instanceArguments;

                /// <summary>
                /// True only between BeginBulkUpdate and EndBulkUpdate; while false,
                /// UpdateParameter2 reuses nothing, so each CreateParameter call adds a new
                /// parameter.
                /// </summary>
                private bool bulkupdate;
                private List<INodeParameter> addedlist = new List<INodeParameter>();
                /// <summary>
                /// Parameters claimed during the current bulk update; EndBulkUpdate keeps these and
                /// removes the rest.
                /// </summary>
                private List<INodeParameter> currentlist = new List<INodeParameter>();
                /// <summary>
                /// Parameters that survive EndBulkUpdate even when unclaimed; MarkAsDefault adds
                /// entries and nothing here removes them, so a default stays protected in every
                /// later pass.
                /// </summary>
                private List<INodeParameter> defaultlist = new List<INodeParameter>();
                private List<INodeParameter> immutables = new List<INodeParameter>();

                protected List<INodeParameter> prms = new List<INodeParameter>();


                public virtual IReadOnlyList<INodeParameter> Parameters { get { return prms; } }//read-only:prms

                public event EventHandler<INodeParameter> ParameterAdded;
		public event EventHandler<INodeParameter> ParameterRemoved;


		public Guid UniqueId { get; private set; }

        /// <summary>
        /// Charmap that gets used when converting parameters, set at design-time
        /// </summary>
        protected StringParameterConverter StringConverter { get { return sConv; } }

        public event EventHandler Renamed;

        protected IFlareContext context;

		protected INodeInstance instance;

		protected TPinFactory pinFactory;

		public INodeParameter<string> Title{get; protected set;}

		/// <summary>
		/// The title parameter is created lazily on the first call and wired to raise Renamed. On
		/// that first call it is built with the same value, so the assignment below sees no change
		/// and Renamed does not fire; a later SetTitle("B") after "A" does fire it. A null title is
		/// ignored by NodeParameter's setter.
		/// </summary>
		public void SetTitle(string title)
		{
				if(Title == null)
				{
					Title = new NodeParameter<string>(new PropertyMetadata("Label", 0), title, sConv);
					Title.ValueChanged += Title_ValueChanged;
				}
				Title.Value = title;
        }

        public string TitleAsString
        {
			get
			{
				return Title == null ? string.Empty : Title.Value;
			}
        }

		void Title_ValueChanged(object sender, EventArgs e)
		{
			if(Renamed != null) Renamed(this, System.EventArgs.Empty);
		}

		public TPinFactory PinFactory
		{
			get { return pinFactory; }
		}

		public INodeInstance Instance
		{
			get{
				return instance;
			}
		}

		public void MarkAsDefault(INodeParameter parameter)
		{
				defaultlist.Add(parameter);
		}

		/// <summary>
		/// Fields are assigned before CreateNodeInstance runs, so an override can read Context,
		/// PinFactory and UniqueId; the creation arguments are stored only afterwards.
		/// </summary>
		public void Construct(Guid uniqueId, TPinFactory pinFactory, IFlareContext context, NodeInstanceCreationArguments args)
		{
			this.context = context;
			this.pinFactory = pinFactory;
			UniqueId = uniqueId;
			instance = CreateNodeInstance(uniqueId, args);
			instanceArguments = args;
		}

        #region ConstructWithInstance

        /// <summary>
        /// Used instead of Construct when the instance already exists; it creates nothing and
        /// leaves UniqueId and Context at whatever they held before.
        /// </summary>
        public void ConstructWithInstance(TPinFactory pinFactory, INodeInstance instance)
		{
			this.pinFactory = pinFactory;
			this.instance = instance;
		}

        #endregion

        protected abstract INodeInstance CreateNodeInstance(Guid id, NodeInstanceCreationArguments args);

        #region UpdateParameters

        /// <summary>
        /// Begins a bulk update
        /// </summary>
        public void BeginBulkUpdate()
        {
            // Clearing the claimed list starts the reclaim pass afresh: anything not claimed again
            // before EndBulkUpdate, attached properties included, is removed then unless marked
            // default.
            currentlist.Clear();
            addedlist.Clear();
            bulkupdate = true;
            this.pinFactory.BeginBulkUpdate();
        }

        /// <summary>
        /// Ends a bulck update.
        /// Removes all remaining parameters that are outdated
        /// </summary>
        public virtual void EndBulkUpdate()
        {
            this.bulkupdate = false;
            List<INodeParameter> parameters = new List<INodeParameter>();
			// Parameters is copied first because RemoveParameter changes the underlying list, and
			// removing from a list while enumerating it would throw.
			foreach (INodeParameter p in Parameters)
				parameters.Add(p);
            foreach (INodeParameter p in parameters)
            {
                // Example: with A and B present, a pass that only calls CreateParameter for A
                // leaves B unclaimed, so B is removed and ParameterRemoved fires for it unless B
                // was passed to MarkAsDefault.
                if (
                    !this.currentlist.Contains(p) &&
                    !this.defaultlist.Contains(p) //Do not remove Defaults
                   )
                {
                    this.RemoveParameter(p.Name);
                }
            }
            this.pinFactory.EndBulkUpdate();
        }
      
        /// <summary>
        /// Updates a parameter.
        /// Or removes it if it needs an update, and returns null.
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        INodeParameter<U> UpdateParameter2<U>(string name)
        {
            // An existing parameter is returned only during a bulk update and only when its type
            // matches exactly. A name hit with another type, such as an int A requested as float,
            // is removed so the caller builds a fresh float A; a miss also returns null.
            if (bulkupdate)
            {
                INodeParameter p = this.GetParameter(name);
                if (p == null)
                    return null;
                if (p.ParameterType == typeof(U))
                {
                    this.currentlist.Add(p);
                    return (INodeParameter<U>)p;
                }
                else
                {
                    //Remove it if needed
                    this.RemoveParameter(name);
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Creates a parameter
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="propertyMetadata"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
		internal INodeParameter<U> DoCreateParameter2<U>(PropertyMetadata propertyMetadata, U defaultValue)
		{
			// A non-null result is an existing parameter already claimed by UpdateParameter2,
			// returned with its current value and metadata; defaultValue applies only to a newly
			// built parameter, and ParameterAdded fires only for those.
			INodeParameter<U> p = this.UpdateParameter2<U>(propertyMetadata.Name);
			if (p == null)
			{
				NodeParameter<U> param = new NodeParameter<U>(propertyMetadata, defaultValue, new StringParameterConverter());
				prms.Add(param);
				currentlist.Add(param);
				addedlist.Add(param);

				if (ParameterAdded != null)
					ParameterAdded(this, param);
				return param;
			}
			return p;
		}

        #endregion

        #region Create Parameter / Metadata

        /// <summary>
        /// Creates, begins tracking and returns a new node param.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        public INodeParameter<TType> CreateParameter<TType>(string name, TType defaultValue)
        {
            //Check if exists
            PropertyMetadata propertyMetadata = new PropertyMetadata(name, 0);
            return this.DoCreateParameter2<TType>(propertyMetadata, defaultValue);
		}

        #endregion

        #region Add property

        /// <summary>
        /// Adds a property, marking it as managed by Flare
        /// You must explicitly pass the type of property.
        /// </summary>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="instance"></param>
        /// <param name="memberInfo"></param>
        /// <param name="name"></param>
        public void AttachProperty<TProperty>(object instance, MemberInfo memberInfo, string name)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (memberInfo == null)
            {
                throw new ArgumentNullException("memberInfo");
            }

            // A property is wrapped only if it has a public getter; without a public setter its
            // setter delegate is null, which makes the parameter NonExposable and its writes
            // no-ops.
            if (memberInfo is PropertyInfo)
            {
                PropertyInfo propertyInfo = (PropertyInfo)memberInfo;
                if (propertyInfo.GetGetMethod() != null)
                {
                    Action<TProperty> setter = (propertyInfo.GetSetMethod() == null) ? null : propertyInfo.BuildSetter<TProperty>(instance);
                    DelegateNodeParameter<TProperty> p = new DelegateNodeParameter<TProperty>(new PropertyMetadata(name, 0), propertyInfo.BuildGetter<TProperty>(instance), setter, sConv);
                    // Custom attributes on the member are copied onto the metadata.
                    p.Metadata.SetOptionalAttributes(memberInfo.GetCustomAttributes().ToArray());
                    // Unlike created parameters, attached ones raise no ParameterAdded and go
                    // straight into the claimed list, so attaching during a bulk update keeps them
                    // through EndBulkUpdate.
                    prms.Add(p);
                    currentlist.Add(p);
                }
            }
            if (memberInfo is FieldInfo)
            {
                FieldInfo fieldInfo = (FieldInfo)memberInfo;
                // Static fields are skipped; instance fields get both a getter and a setter.
                if (!fieldInfo.IsStatic)
                {
                    DelegateNodeParameter<TProperty> p = new DelegateNodeParameter<TProperty>(new PropertyMetadata(name, 0), fieldInfo.BuildGetter<TProperty>(instance), fieldInfo.BuildSetter<TProperty>(instance), sConv);
                    p.Metadata.SetOptionalAttributes(memberInfo.GetCustomAttributes().ToArray());
                    prms.Add(p);
                    currentlist.Add(p);
                }
            }
        }

        #endregion

        #region Remove parameters

        /// <summary>
        /// Removes a parameter
        /// </summary>
        /// <param name="p"></param>
        public void RemoveParameter(INodeParameter p)
        {
            if (p != null)
                prms.Remove(p);
			if(this.ParameterRemoved != null) ParameterRemoved(this, p);
        }

        /// <summary>
        /// Removes a parameter by name
        /// </summary>
        /// <param name="name"></param>
        public void RemoveParameter(string name)
        {
            INodeParameter p = this.GetParameter(name);
            if (p != null)
                prms.Remove(p);
			if(this.ParameterRemoved != null) ParameterRemoved(this, p);
        }
        #endregion

        public IFlareContext Context
        {
            get { return context; }
        }

        #region PlusMinus

        /// <summary>
        /// Starts as a wrapper around null, so IncrementPMParam and DecrementPMParam do nothing
        /// until MarkPlusMinus is called; each mark replaces the previous target.
        /// </summary>
        PlusMinusParameter plusMinusParameter = PlusMinusParameter.Null;

        public void MarkPlusMinus(INodeParameter<int> parameter)
        {
            plusMinusParameter = new PlusMinusParameter(parameter);
        }

        public void IncrementPMParam()
        {
            plusMinusParameter.Increment();
        }

        public void DecrementPMParam()
        {
            plusMinusParameter.Decrement();
        }

        #endregion

    }
}
