/*
 * Creates the timeline track that matches a property's value type, adds it to a track group and
 * returns an evaluator that ties the track to the property. Floats get one Bezier track, and bool,
 * string and int get step tracks. Vector2, Vector3 and Color4 get a composite track over one float
 * Bezier track per component. The two public overloads differ only in how the ids, name and
 * property are supplied, and both funnel into one private builder through a small bundle of
 * delegates. CanAdd lists the same seven types the builder handles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner.Evaluators;

namespace SeldaVik.Runtime.Timeliner
{
    [ComVisible(false)]
    public class TrackFactory
    {
        /// <summary>
        /// For any other type, AddTrack adds no track and returns null.
        /// </summary>
        public static bool CanAdd(Type t)
        {
            return t == typeof (float) ||
                   t == typeof (bool) ||
                   t == typeof (string) ||
                   t == typeof (int) ||
                   t == typeof (SharpDX.Vector2) ||
                   t == typeof (SharpDX.Vector3) ||
                   t == typeof (SharpDX.Color4);
        }

        public static ITrackEvaluator AddTrack(INode node, Func<string> name, TrackGroup group, NodeProperty nodeProperty)
        {
            // The name is recomputed on each call. Without a node the caller's delegate is used;
            // otherwise the result is the node's current title and the property name joined by a
            // dash, so a node titled Blur with a property Radius gives Blur-Radius.
            string getNameFunc() => (node == null ? name() : (node.Title + "-" + nodeProperty.PropertyName));
            // The group and track ids are read through delegates on every access, so a node moved
            // to another patch reports its current parent patch id; without a node the group id
            // follows the group and the track id is empty.
            var constructionInfo = new TrackConstructionInfo
            {
                groupIdFunc = () => node == null ? group.GroupId : node.ParentPatch.Id,
                property = nodeProperty,
                trackIdFunc = () => (node == null ? Guid.Empty : node.Id),
                getNameFunc = getNameFunc
            };

            return AddTrack(group, nodeProperty.DataType, constructionInfo);
        }

        /// <summary>
        /// Builds a track that is not tied to a node. The group id follows the group, and the
        /// property is made by NodeProperty.Unknown for the given type.
        /// </summary>
        public static ITrackEvaluator AddTrack(TrackGroup group, Type type, Func<Guid> trackIdFunc, Func<string> nodeName)
        {
            var constructionInfo = new TrackConstructionInfo
            {
                groupIdFunc = () => group.GroupId,
                property = NodeProperty.Unknown(type),
                trackIdFunc = trackIdFunc,
                getNameFunc = nodeName
            };

            return AddTrack(group, type, constructionInfo);
        }

        /// <summary>
        /// Bundles the delegates and the property so that every track type is built from the same
        /// inputs.
        /// </summary>
        private sealed class TrackConstructionInfo
        {
            public Func<Guid> groupIdFunc;
            public Func<Guid> trackIdFunc;
            public Func<string> getNameFunc;
            public NodeProperty property;
        }

        /// <summary>
        /// Each branch creates the track, registers it with the group, then asks the property for
        /// an update action plus a second action returned through out. Both actions are handed to
        /// the evaluator.
        /// </summary>
        private static ITrackEvaluator AddTrack(TrackGroup group, Type type, TrackConstructionInfo constructionInfo)
        {
            ITrackEvaluator evaluator = null;
            // Floats, vectors and colors return directly from their branch. Bool, string and int
            // fall through to the shared return at the end.
            if (type == typeof (float))
            {
                var floatTrack = CreateFloatBezierTrack(constructionInfo);
                group.AddTrack(floatTrack);
                Action property;
                var update = constructionInfo.property.GetUpdateAction<float>(out property);
                return new FloatBezierTrackEvaluator(floatTrack, constructionInfo.property, update, property);
            }

            if (type == typeof (bool))
            {
                var boolTrack = CreateStepTrack<bool>(constructionInfo);
                group.AddTrack(boolTrack);
                Action property;
                var update = constructionInfo.property.GetUpdateAction<bool>(out property);
                evaluator = new BoolTrackEvaluator(boolTrack, constructionInfo.property, update, property);
            }
            else if (type == typeof (string))
            {
                var stringTrack = CreateStepTrack<string>(constructionInfo);
                group.AddTrack(stringTrack);
                Action property;
                var update = constructionInfo.property.GetUpdateAction<string>(out property);
                evaluator = new StringTrackEvaluator(stringTrack, constructionInfo.property, update, property);
            }
            else if (type == typeof (int))
            {
                var intTrack = CreateStepTrack<int>(constructionInfo);
                group.AddTrack(intTrack);
                Action property;
                var update = constructionInfo.property.GetUpdateAction<int>(out property);
                evaluator = new IntTrackEvaluator(intTrack, constructionInfo.property, update, property);
            }
            else
            {
                // Each component is its own float Bezier track that shares the parent's id
                // delegates and property name. The components are told apart only by a fixed
                // component name, while the composite carries the display name.
                if (type == typeof (SharpDX.Vector2))
                {
                    var xTrack = new FloatBezierTrack(constructionInfo.groupIdFunc, constructionInfo.trackIdFunc, constructionInfo.property.PropertyName, () => "X");
                    var yTrack = new FloatBezierTrack(constructionInfo.groupIdFunc, constructionInfo.trackIdFunc, constructionInfo.property.PropertyName, () => "Y");
                    var groupTrack = CreateCompositeTrack<SharpDX.Vector2>(constructionInfo, new ITrack[] {xTrack, yTrack});
                    group.AddTrack(groupTrack);
                    Action property;
                    var update = constructionInfo.property.GetUpdateAction<SharpDX.Vector2>(out property);
                    return new Vector2TrackEvaluator(groupTrack, xTrack, yTrack, constructionInfo.property, update, property);
                }

                if (type == typeof (SharpDX.Vector3))
                {
                    var xTrack = new FloatBezierTrack(constructionInfo.groupIdFunc, constructionInfo.trackIdFunc, constructionInfo.property.PropertyName, () => "X");
                    var yTrack = new FloatBezierTrack(constructionInfo.groupIdFunc, constructionInfo.trackIdFunc, constructionInfo.property.PropertyName, () => "Y");
                    var zTrack = new FloatBezierTrack(constructionInfo.groupIdFunc, constructionInfo.trackIdFunc, constructionInfo.property.PropertyName, () => "Z");
                    var groupTrack = CreateCompositeTrack<SharpDX.Vector3>(constructionInfo, new ITrack[] {xTrack, yTrack, zTrack});
                    group.AddTrack(groupTrack);
                    Action property;
                    var update = constructionInfo.property.GetUpdateAction<SharpDX.Vector3>(out property);
                    return new Vector3TrackEvaluator(groupTrack, xTrack, yTrack, zTrack, constructionInfo.property, update, property);
                }

                if (type == typeof (SharpDX.Color4))
                {
                    // The red, green and blue channels get a matching tint; alpha is left without
                    // one.
                    var redTrack = new FloatBezierTrack(constructionInfo.groupIdFunc, constructionInfo.trackIdFunc, constructionInfo.property.PropertyName, () => "Red") {ChannelColor = SharpDX.Color.Red};
                    var greenTrack = new FloatBezierTrack(constructionInfo.groupIdFunc, constructionInfo.trackIdFunc, constructionInfo.property.PropertyName, () => "Green") {ChannelColor = SharpDX.Color.Green};
                    var blueTrack = new FloatBezierTrack(constructionInfo.groupIdFunc, constructionInfo.trackIdFunc, constructionInfo.property.PropertyName, () => "Blue") {ChannelColor = SharpDX.Color.Blue};
                    var alphaTrack = new FloatBezierTrack(constructionInfo.groupIdFunc, constructionInfo.trackIdFunc, constructionInfo.property.PropertyName, () => "Alpha");
                    var groupTrack = CreateCompositeTrack<SharpDX.Color4>(constructionInfo, new ITrack[] {redTrack, greenTrack, blueTrack, alphaTrack});
                    group.AddTrack(groupTrack);
                    Action property;
                    var update = constructionInfo.property.GetUpdateAction<SharpDX.Color4>(out property);
                    return new Color4TrackEvaluator(groupTrack, redTrack, greenTrack, blueTrack, alphaTrack, constructionInfo.property, update, property);
                }
            }
            // This return is reached by the step-track types, and yields null when no branch
            // matched.
            return evaluator;
        }

        /// <summary>
        /// The shared id and name delegates are passed on, so composite and single tracks report
        /// ids and names the same way.
        /// </summary>
        private static CompositeTrack CreateCompositeTrack<TValue>(TrackConstructionInfo info, IReadOnlyList<ITrack> childTracks) => 
            new CompositeTrack(typeof(TValue), info.groupIdFunc, info.trackIdFunc, info.getNameFunc, info.property.PropertyName, childTracks);

        private static StepTrack<TValue> CreateStepTrack<TValue>(TrackConstructionInfo info) => 
            new StepTrack<TValue>(info.groupIdFunc, info.trackIdFunc, info.property.PropertyName, info.getNameFunc);

        private static FloatBezierTrack CreateFloatBezierTrack(TrackConstructionInfo info) => 
            new FloatBezierTrack(info.groupIdFunc, info.trackIdFunc, info.property.PropertyName, info.getNameFunc);
    }
}
