/*
 * Maps a struct to and from pins, with one pin for each public instance field that has no
 * IgnoreAttribute. RootStructJoinNode reads the field pins into a private struct and writes it to
 * one "Output" pin. RootStructSplitNode reads one "Input" pin and writes each field to its own
 * pin. Both create their pins and a compiled copy action once, in AssignType, which
 * AssignContainer calls; Evaluate then runs that action.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    [ClosedGeneric]
    public class RootStructJoinNode<T> : IRootNodeInstance where T : struct
    {
        protected IRootNodeContainer container;

        private Action evaluateAction;
        private IDataSource<T> output;
        private List<IDataSinkPinInstance> inputPin = new List<IDataSinkPinInstance>();
        /// <summary>
        /// Working copy that the compiled action fills one field at a time; Evaluate then writes it
        /// out as a whole.
        /// </summary>
        private T data;

        public void Evaluate()
        {
            // The copy has to run first so the output carries this evaluation's input values.
            evaluateAction();
            output.Value = data;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            AssignType();
        }

        public void AssignType()
        {
            //Output
            PropertyMetadata childMetadata = new PropertyMetadata("Output");
            output = container.CreateDataSource<T>(childMetadata);

            //Inputs
            var childFields = typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            List<Expression> expressions = new List<Expression>();

            // For a struct with public fields X and Y and an ignored field Z, this makes pins X
            // and Y and two assignments.
            foreach (var item in childFields)
            {
                if (item.GetCustomAttribute<IgnoreAttribute>() == null)
                {
                    //get default
                    var defaultAttribute = item.GetCustomAttribute<DefaultAttribute>();

                    // Chooses a factory method by its position in IDataPinFactory.GetMethods():
                    // position 1 when the field has a DefaultAttribute, position 2 otherwise. The
                    // Invoke below passes either two arguments (metadata and default) or one, so
                    // each position has to hold a generic method taking that many parameters.
                    int methodIndex = defaultAttribute == null ? 2 : 1;
                    //Dertermine what reflection method should be invoked
                    var createPinInstanceMethodGeneric = typeof(IDataPinFactory).GetMethods()[methodIndex].MakeGenericMethod(item.FieldType);

                    PropertyMetadata childMetadata1 = new PropertyMetadata(item.Name);
                    IDataSinkPinInstance inputPinInstance = (defaultAttribute == null) ? (IDataSinkPinInstance)createPinInstanceMethodGeneric.Invoke(container, new object[] { childMetadata1 }) : (IDataSinkPinInstance)createPinInstanceMethodGeneric.Invoke(container, new object[] { childMetadata1, defaultAttribute.DefaultValue });
                    // Builds this.data.<field> = pin.Value, with both the pin and this held as
                    // constants in the tree.
                    Expression expression = Expression.Assign(Expression.PropertyOrField(Expression.PropertyOrField(Expression.Constant(this), "data"), item.Name), Expression.PropertyOrField(Expression.Constant(inputPinInstance), "Value"));
                    expressions.Add(expression);
                    inputPin.Add(inputPinInstance);
                }
            }
            // Expression.Block needs at least one expression, so a struct with no usable fields
            // makes this throw.
            Expression block = Expression.Block(expressions.ToArray());

            evaluateAction = Expression.Lambda<Action>(block).Compile();
        }
    }


    [ComVisible(false)]
    public class RootStructSplitNode<T> : IRootNodeInstance where T : struct
    {
        protected IRootNodeContainer container;

        private Action evaluateAction;
        private IDataSink<T> input;
        private List<IDataSourcePinInstance> outputPins = new List<IDataSourcePinInstance>();
        private T data;

        public void Evaluate()
        {
            // The struct is copied in before the action runs, because the action reads each field
            // from data.
            data = input.Value;
            evaluateAction();
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            AssignType();
        }

        public void AssignType()
        {
            //Input
            PropertyMetadata childMetadata = new PropertyMetadata("Input");
            input = container.CreateDataSink<T>(childMetadata);

            //Outputs
            var childFields = typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            List<Expression> expressions = new List<Expression>();

            foreach (var item in childFields)
            {
                if (item.GetCustomAttribute<IgnoreAttribute>() == null)
                {

                    //Dertermine what reflection method should be invoked
                    var createPinInstanceMethodGeneric = typeof(IDataPinFactory).GetMethods()[0].MakeGenericMethod(item.FieldType);

                    PropertyMetadata childMetadata1 = new PropertyMetadata(item.Name);
                    // Output pins come from the method at position 0 of
                    // IDataPinFactory.GetMethods(), called with the metadata only.
                    IDataSourcePinInstance outputPin = (IDataSourcePinInstance)createPinInstanceMethodGeneric.Invoke(container, new object[] { childMetadata1 });
                    // Builds pin.Value = this.data.<field>, the reverse of the join node's
                    // assignment.
                    Expression expression = Expression.Assign(Expression.PropertyOrField(Expression.Constant(outputPin), "Value"), Expression.PropertyOrField(Expression.PropertyOrField(Expression.Constant(this), "data"), item.Name));
                    expressions.Add(expression);
                    outputPins.Add(outputPin);
                }
            }
            // As in the join node, a struct with no usable fields leaves the block empty, and
            // Expression.Block throws.
            Expression block = Expression.Block(expressions.ToArray());

            evaluateAction = Expression.Lambda<Action>(block).Compile();
        }
    }

}
