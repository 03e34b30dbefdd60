/*
 * Rebuilds timeline tracks from a JSON TimelineDTO in two ways: one Load binds tracks to node
 * parameters or pins found in the project's patch tree, and the other fills a clip manager whose
 * tracks are keyed by group and node id. Both deserialize with Newtonsoft.Json, log and stop on a
 * parse failure, and then walk the track list in the order bezier, step, composite. Top-level
 * entries, which have a null parent, are registered anew, while children of a composite are looked
 * up by name among the composite's existing tracks. Once a track is in hand, the Fill methods copy
 * display settings and keyframes onto it.
 */
using System;
using SharpDX;
using Newtonsoft.Json;
using SeldaVik.Core.Application;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Serialization.Graph;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.API;
using System.Linq;

namespace SeldaVik.Core.Serialization.Timeliner
{    
    public static class TimelineLoader
    {
        /// <summary>
        /// Gets a StepTrack of the value type, either registered with the clip manager at top level
        /// or found inside the parent, and then fills it. FillStepTrack ignores a null track.
        /// </summary>
        private static void LoadStepClip<TValue>(ClipManagerBase clipManager, StepTrackDTO trackDTO, CompositeTrack parentTrack, Func<string, TValue> deserializer)
        {
            var track = LoadOrRegisterClip<StepTrack<TValue>>(clipManager, typeof(TValue), trackDTO.CommonData, parentTrack);
            FillStepTrack(track, trackDTO, deserializer);
        }
        
        private static void LoadFloatBezierClip(ClipManagerBase clipManager, FloatBezierTrackDTO trackDTO, CompositeTrack parentTrack)
        {
            var track = LoadOrRegisterClip<FloatBezierTrack>(clipManager, typeof(float), trackDTO.CommonData, parentTrack);
            FillFloatBezierTrack(track, trackDTO);
        }

        /// <summary>
        /// dataType comes from the composite's TypeName and is null when that name is not one the
        /// walk maps. Display settings are applied before children load, and the children recurse
        /// with this track as parent, so they are found by name inside it.
        /// </summary>
        private static void LoadCompositeClip(ClipManagerBase clipManager, Type dataType, CompositeTrackDTO trackDTO, CompositeTrack parentTrack)
        {
            var track = LoadOrRegisterClip<CompositeTrack>(clipManager, dataType, trackDTO.CommonData, parentTrack);
            if (track == null)
                return;

            track.IsCollapsed = trackDTO.IsCollapsed;

            track.Details.ShowDetails = trackDTO.CommonData.ShowDetails;
            // DetailsHeight is kept at 10 or more: a stored 0 becomes 10, while a stored 40 stays
            // 40.
            track.Details.DetailsHeight = Math.Max(trackDTO.CommonData.DetailsHeight, 10);
            track.Looped = trackDTO.CommonData.Looped;
            LoadClipChildList(clipManager, trackDTO.TrackList, track);
        }        

        /// <summary>
        /// Same walk as LoadClipList but with no null check on trackList, so a composite's
        /// TrackList must be present.
        /// </summary>
        private static void LoadClipChildList(ClipManagerBase clipManager, TrackListDTO trackList, CompositeTrack parentTrack)
        {
            for (int j = 0; j < trackList.BezierTracks.Length; j++)
            {
                var btrackDTO = trackList.BezierTracks[j];
                LoadFloatBezierClip(clipManager, btrackDTO, parentTrack);
            }

            for (int j = 0; j < trackList.StepTracks.Length; j++)
            {
                var dstrackDTO = trackList.StepTracks[j];

                // Step tracks are dispatched on TypeName, and a name other than string, int or
                // bool matches none of the checks, so the entry is skipped. For bool only the
                // exact text "1" gives true, so "0" or "true" load as false. int.Parse throws on
                // text that is not an integer.
                if (dstrackDTO.TypeName == "string")
                    LoadStepClip(clipManager, dstrackDTO, parentTrack, s => s);
                if (dstrackDTO.TypeName == "int")
                    LoadStepClip(clipManager, dstrackDTO, parentTrack, (integ) => int.Parse(integ));
                if (dstrackDTO.TypeName == "bool")
                    LoadStepClip(clipManager, dstrackDTO, parentTrack, (b) => b == "1");
            }

            for (int j = 0; j < trackList.CompositeTracks.Length; j++)
            {
                Type dataType = null;
                var trackdDTO = trackList.CompositeTracks[j];

                // Names other than vector2, vector3 and color4 leave dataType null, and that null
                // is still passed on to LoadCompositeClip.
                if (trackdDTO.TypeName == "vector2")
                    dataType = typeof(Vector2);
                if (trackdDTO.TypeName == "vector3")
                    dataType = typeof(Vector3);
                if (trackdDTO.TypeName == "color4")
                    dataType = typeof(Color4);

                LoadCompositeClip(clipManager, dataType, trackList.CompositeTracks[j], parentTrack);
            }
        }
        
        /// <summary>
        /// Entry point of the clip walk. A null list loads nothing, but the three arrays inside a
        /// list must be non-null because their Length is read directly.
        /// </summary>
        private static void LoadClipList(ClipManagerBase clipManager, TrackListDTO trackList, CompositeTrack parentTrack)
        {
            if (trackList == null)
                return;

            for (int j = 0; j < trackList.BezierTracks.Length; j++)
            {
                var btrackDTO = trackList.BezierTracks[j];
                LoadFloatBezierClip(clipManager, btrackDTO, parentTrack);
            }

            for (int j = 0; j < trackList.StepTracks.Length; j++)
            {
                var dstrackDTO = trackList.StepTracks[j];

                if (dstrackDTO.TypeName == "string")
                    LoadStepClip(clipManager, dstrackDTO, parentTrack, s => s);
                if (dstrackDTO.TypeName == "int")
                    LoadStepClip(clipManager, dstrackDTO, parentTrack, (integ) => int.Parse(integ));
                if (dstrackDTO.TypeName == "bool")
                    LoadStepClip(clipManager, dstrackDTO, parentTrack, (b) => b == "1");
            }

            for (int j = 0; j < trackList.CompositeTracks.Length; j++)
            {
                Type dataType = null;
                var trackdDTO = trackList.CompositeTracks[j];

                if (trackdDTO.TypeName == "vector2")
                    dataType = typeof(Vector2);
                if (trackdDTO.TypeName == "vector3")
                    dataType = typeof(Vector3);
                if (trackdDTO.TypeName == "color4")
                    dataType = typeof(Color4);
                LoadCompositeClip(clipManager, dataType, trackList.CompositeTracks[j], parentTrack);
            }
        }
        
        /// <summary>
        /// Finds the patch that holds the track's node, either the root itself or one found by a
        /// recursive search; an unknown PatchId returns the default (null) at once. Before any
        /// lookup, the stored parameter name is mapped through versionRenamer.GetPinName, keyed by
        /// the node's system name. A matching parameter is tried first and a pin second, and either
        /// way the track is registered with the timeline under the node's patch hierarchy.
        /// </summary>
        private static TTrack RegisterAndGetTrack<TTrack>(Project project, TrackCommonDataDTO commonData, IVersionRenamer versionRenamer)
            where TTrack : ITrack
        {
            IPatch patch;
            if (project.MainGraph.RootPatch.Id == commonData.PatchId)
                patch = project.MainGraph.RootPatch;
            else
            {
                if (project.MainGraph.RootPatch.FindPatchRecursive(commonData.PatchId) == null)
                    return default(TTrack);
                else
                    patch = (AbstractPatch)project.MainGraph.RootPatch.FindPatchRecursive(commonData.PatchId).AsPatch().Patch;
            }                

            if (patch != null || commonData.PatchId == Guid.Empty)
            {
                var node = (Node)patch.FindNode(commonData.NodeId);
                if (node != null)
                {
                    var paramName = commonData.ParameterName;
                    paramName = versionRenamer.GetPinName(node.Metadata.SystemName, paramName);

                    var param = node.NodeContainer.GetParameter(paramName);
                    if (param != null)
                    {
                        var hierarchy = PatchHierarchyHelper.BuildHierarchy(project, node);
                        return (TTrack)project.Timeline.RegisterTrack(hierarchy, node, param);
                    }

                    // Reached only when no parameter has the mapped name. The cast requires the
                    // pin's raw instance to implement IDataSinkPinInstance.
                    var pin = node.FindPin(paramName);
                    if (pin != null)
                    {
                        var hierarchy = PatchHierarchyHelper.BuildHierarchy(project, node);
                        var dataSinkPin = (IDataSinkPinInstance)pin.RawInstance;
                        return (TTrack)project.Timeline.RegisterTrack(hierarchy, node, dataSinkPin);
                    }
                }
            }

            // Returned when the node is missing or has no parameter or pin with the mapped name.
            // That is null for the track classes used here, so the caller's Fill step or composite
            // load does nothing.
            return default(TTrack);
        }
        
        /// <summary>
        /// Linear search over the composite's Tracks that returns the first child whose Name equals
        /// name, cast to the requested track type, so with duplicate names the earliest child wins.
        /// With no match, the default (null) comes back.
        /// </summary>
        private static TTrack FindClipInComposite<TTrack>(CompositeTrack parentTrack, string name)
            where TTrack : ITrack
        {
            for (int i = 0; i < parentTrack.Tracks.Count; i++)
            {
                if (parentTrack.Tracks[i].Name == name)
                    return (TTrack)parentTrack.Tracks[i];
            }            
            return default(TTrack);
        }        

        /// <summary>
        /// A null parent means a top-level entry that must be registered against a node. Otherwise
        /// the track is expected to already exist as a child of the composite.
        /// </summary>
        private static TTrack LoadOrRegisterTrack<TTrack>(Project project, TrackCommonDataDTO commonData, CompositeTrack parentTrack, IVersionRenamer versionRenamer)
            where TTrack : ITrack
        {
            if (parentTrack == null)
                return RegisterAndGetTrack<TTrack>(project, commonData, versionRenamer);
            else
                return FindClipInComposite<TTrack>(parentTrack, commonData.Name);
        }

        /// <summary>
        /// The track takes the node id as its guid and the stored name, or "Track" when none was
        /// saved. Its group is the first timeline group whose GroupId equals the PatchId. First
        /// throws when there is no such group, so groups must be added before tracks, as the
        /// clip-manager Load does.
        /// </summary>
        private static TTrack RegisterAndGetClip<TTrack>(ClipManagerBase clipManager, Type dataType, TrackCommonDataDTO commonData)
            where TTrack : ITrack
        {
            var uid = commonData.NodeId;
            var name = commonData.Name ?? "Track";

            Func<Guid> guidProvider = () => uid;
            Func<string> nameProvider = () => name;
            var trackGroup = clipManager.Timeline.Groups.Where(g => g.GroupId == commonData.PatchId).First();

            return (TTrack)clipManager.AddTrack(trackGroup, dataType, guidProvider, nameProvider);
        }
        
        private static TTrack LoadOrRegisterClip<TTrack>(ClipManagerBase clipManager,Type dataType,TrackCommonDataDTO commonData, CompositeTrack parentTrack)
            where TTrack : ITrack
        {
            if (parentTrack == null)
                return RegisterAndGetClip<TTrack>(clipManager, dataType, commonData);
            else
                return FindClipInComposite<TTrack>(parentTrack, commonData.Name);
        }

        /// <summary>
        /// Clearing is optional, so with clear set to false the loaded tracks and rulers are added
        /// to what the timeline already holds. Only deserialization sits inside the try, so later
        /// errors are not caught here.
        /// </summary>
        public static void Load(string data, TimelineManagerBase tm, Project project, ILogger logger, bool clear, IVersionRenamer versionRenamer)
        {
            if (clear)
                tm.Timeline.Clear();

            TimelineDTO timelineDto;
            try
            {
                timelineDto = JsonConvert.DeserializeObject<TimelineDTO>(data);
            }
            catch (Exception exception)
            {
                logger.Log(NotificationSeverity.Error, "Could not load timeliner");
                logger.Log(NotificationSeverity.Error, exception.Message);
                return;
            }

            // Top-level tracks are registered against project nodes, with null as the parent.
            LoadTrackList(project, timelineDto.TrackList, null, versionRenamer);

            if (timelineDto.Groups != null)
            {
                foreach (var trackGroup in tm.Timeline.Groups)
                {
                    var group = timelineDto.Groups.Where(g => trackGroup.GroupId == g.Id).FirstOrDefault();
                }
            }

            // Each stored ruler frame is added as it is; a missing list adds none.
            if (timelineDto.Rulers != null)
            {
                foreach(var rulerFrame in timelineDto.Rulers)
                {
                    tm.Timeline.AddRuler(rulerFrame);                    
                }
            }
        }


        /// <summary>
        /// Always clears first, then creates every stored group before any track, because
        /// RegisterAndGetClip looks groups up by id. Groups is read with no null check.
        /// </summary>
        public static void Load(string data, ClipManagerBase clipManager, Project project, ILogger logger)
        {            
            clipManager.Timeline.Clear();

            TimelineDTO timelineDto;
            try
            {
                timelineDto = JsonConvert.DeserializeObject<TimelineDTO>(data);
            }
            catch (Exception exception)
            {
                logger.Log(NotificationSeverity.Error, "Could not load clips");
                logger.Log(NotificationSeverity.Error, exception.Message);
                return;
            }

            foreach (var trackGroup in timelineDto.Groups)
            {
                Guid uid = trackGroup.Id;
                string name = trackGroup.Name;

                // The providers hand AddGroup the stored id and name, so the groups keep the ids
                // that track entries point at through PatchId.
                Func<Guid> guidProvider = () => uid;
                Func<string> nameProvider = () => name;

                var g = clipManager.Timeline.AddGroup(guidProvider, nameProvider);
                g.IsCollapsed = trackGroup.IsCollapsed;
            }

            LoadClipList(clipManager, timelineDto.TrackList, null);
        }
        
        /// <summary>
        /// Applies display settings, then builds one Keyframe per stored entry at the stored time,
        /// with the value text turned into TValue by the deserializer. All keyframes are added in a
        /// single AddKeyFrames call, in stored order.
        /// </summary>
        private static void FillStepTrack<TValue>(StepTrack<TValue> stepTrack, StepTrackDTO trackDTO, Func<string,TValue> deserializer)
        {
            if (stepTrack == null)
                return;

            stepTrack.Details.ShowDetails = trackDTO.CommonData.ShowDetails;
            stepTrack.Details.DetailsHeight = Math.Max(trackDTO.CommonData.DetailsHeight, 10);
            stepTrack.Looped = trackDTO.CommonData.Looped;

            var stepKeyFrames = new Keyframe<TValue>[trackDTO.Keyframes.Length];
            for (int k = 0; k < trackDTO.Keyframes.Length; k++)
            {
                var kf = trackDTO.Keyframes[k];

                stepKeyFrames[k] = new Keyframe<TValue>(kf.CommonData.Time, deserializer(kf.Value));
            }

            stepTrack.AddKeyFrames(stepKeyFrames);
        }

        /// <summary>
        /// Copies smoothing and display settings, then turns each stored keyframe into a
        /// FloatBezierKeyframe with a left and a right knot and carries over its NoInterpolation
        /// flag.
        /// </summary>
        private static void FillFloatBezierTrack(FloatBezierTrack bezierTrack, FloatBezierTrackDTO trackDTO)
        {
            if (bezierTrack == null)
                return;

            bezierTrack.SmoothAmount = trackDTO.SmoothAmount;

            bezierTrack.Details.ShowDetails = trackDTO.CommonData.ShowDetails;
            bezierTrack.Details.DetailsHeight = Math.Max(trackDTO.CommonData.DetailsHeight, 10);
            bezierTrack.Looped = trackDTO.CommonData.Looped;

            var keyframes = new FloatBezierKeyframe[trackDTO.Keyframes.Length];
            
            for (int k = 0; k < trackDTO.Keyframes.Length; k++)
            {
                var kf = trackDTO.Keyframes[k];
                // With LeftTime above zero, the stored knots are offsets: each knot's time is the
                // keyframe time minus its stored time, and its value is the keyframe value minus
                // its handle. Example: Time 2, Value 5, LeftTime 0.5 and LeftHandle 1 give a left
                // knot at (1.5, 4), while RightTime -0.5 and RightHandle -1 give a right knot at
                // (2.5, 6).
                if (kf.LeftTime > 0f) //Left Bezier Knot is actually not a knot, just here for BW Compatibility
                {
                    keyframes[k] = new FloatBezierKeyframe(kf.CommonData.Time,
                                                                kf.Value,
                                                                new FloatBezierKnot(kf.CommonData.Time - kf.LeftTime,
                                                                                    kf.Value - kf.LeftHandle),
                                                                new FloatBezierKnot(kf.CommonData.Time - kf.RightTime,
                                                                                    kf.Value - kf.RightHandle));
                    keyframes[k].NoInterpolation = kf.NoInterpolation;
                }
                else
                {
                    // Otherwise the stored times and handles are passed unchanged as the knots.
                    keyframes[k] = new FloatBezierKeyframe(kf.CommonData.Time,
                                                                kf.Value,
                                                                new FloatBezierKnot(kf.LeftTime,
                                                                                    kf.LeftHandle),
                                                                new FloatBezierKnot(kf.RightTime,
                                                                                    kf.RightHandle));
                    keyframes[k].NoInterpolation = kf.NoInterpolation;
                }
            }
            bezierTrack.AddKeyFrames(keyframes);
        }

        /// <summary>
        /// Project-side twin of LoadStepClip: registers against a node at top level, or finds the
        /// child by name inside the composite.
        /// </summary>
        private static void LoadStepTrack<TValue>(Project project, StepTrackDTO trackDTO, CompositeTrack parentTrack, Func<string, TValue> deserializer, IVersionRenamer versionRenamer)
        {
            var track = LoadOrRegisterTrack<StepTrack<TValue>>(project,trackDTO.CommonData, parentTrack, versionRenamer);
            FillStepTrack(track, trackDTO, deserializer);
        }

        private static void LoadFloatBezierTrack(Project project, FloatBezierTrackDTO trackDTO, CompositeTrack parentTrack, IVersionRenamer versionRenamer)
        {
            var track = LoadOrRegisterTrack<FloatBezierTrack>(project, trackDTO.CommonData, parentTrack, versionRenamer);
            FillFloatBezierTrack(track, trackDTO);
        }

        /// <summary>
        /// Unlike the clip path, no data type is derived from TypeName here; the result is just
        /// cast to CompositeTrack. A null result, when the node, parameter or pin is not found,
        /// skips the whole subtree.
        /// </summary>
        private static void LoadCompositeTrack(Project project, CompositeTrackDTO trackDTO, CompositeTrack parentTrack, IVersionRenamer versionRenamer)
        {
            var track = LoadOrRegisterTrack<CompositeTrack>(project, trackDTO.CommonData, parentTrack, versionRenamer);
            if (track == null)
                return;

            track.IsCollapsed = trackDTO.IsCollapsed;

            track.Details.ShowDetails = trackDTO.CommonData.ShowDetails;
            track.Details.DetailsHeight = Math.Max(trackDTO.CommonData.DetailsHeight, 10);
            track.Looped = trackDTO.CommonData.Looped;
            LoadTrackList(project, trackDTO.TrackList, track, versionRenamer);
        }

        /// <summary>
        /// Loads bezier, step and composite entries in that order. Composites recurse, so nested
        /// track lists load depth first.
        /// </summary>
        private static void LoadTrackList(Project project, TrackListDTO trackList, CompositeTrack parentTrack, IVersionRenamer versionRenamer)
        {
            if (trackList == null)
                return;

            for (int j = 0; j < trackList.BezierTracks.Length; j++)
            {
                var btrackDTO = trackList.BezierTracks[j];
                LoadFloatBezierTrack(project, btrackDTO, parentTrack, versionRenamer);
            }

            for (int j = 0; j < trackList.StepTracks.Length; j++)
            {
                var dstrackDTO = trackList.StepTracks[j];
                
                // Same TypeName dispatch as in the clip walk, so unrecognised names are skipped.
                if (dstrackDTO.TypeName == "string")
                    LoadStepTrack(project, dstrackDTO, parentTrack, s => s, versionRenamer);
                if (dstrackDTO.TypeName == "int")
                    LoadStepTrack(project, dstrackDTO, parentTrack, (integ) => int.Parse(integ), versionRenamer);
                if (dstrackDTO.TypeName == "bool")
                    LoadStepTrack(project, dstrackDTO, parentTrack, (b) => b == "1", versionRenamer);
            }

            for (int j = 0; j < trackList.CompositeTracks.Length; j++)
            {
                LoadCompositeTrack(project, trackList.CompositeTracks[j], parentTrack, versionRenamer);
            }            
        }
    }
}
