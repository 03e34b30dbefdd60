/*
 * Samples one timeline track at a fixed frame rate and packs the samples into an immutable 1D
 * texture for shaders. Every public node method goes through one of the two GetClipTexture
 * methods. These share a single cached texture together with the clip id, frame rate and mode it
 * was built for. The texture is rebuilt only when one of those inputs changes, when the
 * ValueToVector3 parameters change, or when a keyframe event on the watched track sets the reset
 * flag. Two nodes that ask for different clips therefore dispose and rebuild the texture on every
 * call.
 */
#region Using Directives

using System;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.DXGI;
using SharpDX;
using SeldaVik.Runtime.Timeliner.Attributes;
using Utilities = SeldaVik.Core.Utilities;

#endregion Using Directives

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Nodes that sample a timeline clip into a 1d texture.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ClipToTextureNodes : IDisposable
    {
        /// <summary>
        /// Sets only where sampling starts. Sampling always ends at the time of the last raw
        /// keyframe.
        /// </summary>
        public enum Mode
        {           
            /// <summary>
            /// Generate a texture with values from time 0.0 to the last keyframes
            /// </summary>
            ZeroToLast,
            /// <summary>
            /// Generate a texture with values from the first to the last keyframe
            /// </summary>
            FirstToLast            
        }

        #region Constructor

        readonly ClipManagerBase clips;
        readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Both dependencies are required: clips supplies the timeline and the evaluators, and
        /// graphicsDevice creates the textures.
        /// </summary>
        public ClipToTextureNodes(ClipManagerBase clips, Direct3D11GraphicsDevice graphicsDevice)
        {
            if (clips == null)
            {
                throw new ArgumentNullException("clips");
            }
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.clips = clips;
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Returns null both for a missing track and for a track whose DataType is not exactly T.
        /// Callers treat a track of the wrong type the same as a missing clip.
        /// </summary>
        private ITrackEvaluator<T> GetTrackEvaluator<T>(ITrack track)
        {
            if (track == null){
                return null;
            }
            if (track.DataType != typeof(T)){
                return null;
            }
            return clips.GetEvaluator<T>(track);
        }


        /// <summary>
        /// The cached texture and the clip id, frame rate and mode it was built from. Both
        /// GetClipTexture methods and all public nodes share this state.
        /// </summary>
        private Texture1dReadView currentClip;
        private Guid currentClipId;
        private float currentFramesPerSecond = 60;
        private ClipToTextureNodes.Mode currentMode ;

        /// <summary>
        /// Set when an input changes or a keyframe event fires. It is cleared only after a rebuild
        /// attempt, whether or not that attempt produced a texture.
        /// </summary>
        private bool reset;

        /// <summary>
        /// The track whose keyframe events are subscribed, so that they can be unsubscribed before
        /// a different track is looked up.
        /// </summary>
        private ITrack currentTrack;

        /// <summary>
        /// Converts each sample with conversionFunc before storing it, for sources whose layout
        /// does not match the texel format (such as Vector3 or a single float widened to four
        /// components).
        /// </summary>
        private Texture1dReadView GetClipTexture<TSource, TDest>([Clip]Guid clipId, Func<TSource, TDest> conversionFunc, Format format, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60.0f) where TDest : struct
        {
            // Comparing against the cached inputs is what avoids building a new texture on every
            // call when nothing has changed.
            if (currentClipId != clipId || currentFramesPerSecond != framesPerSecond || mode != currentMode){
                reset = true;
                currentClipId = clipId;
                currentFramesPerSecond = framesPerSecond;
                currentMode = mode;
            }
            if (reset){
                // Disposes the old texture before the lookup, so a clip that is missing, too short
                // or of the wrong type never keeps serving the previous clip's texture.
                Utilities.SafeDispose(ref currentClip);
                if (currentTrack != null) {
                    // Unsubscribes from the previous track so its edits stop forcing rebuilds and
                    // the handlers are never attached twice to the same track.
                    currentTrack.KeyFrameAdded -= OnChange;
                    currentTrack.KeyFrameRemoved -= OnChange;
                    currentTrack.KeyFramesChanged  -= OnKeyFramesChanged;
                }
                var track = this.clips.Timeline.FindTrackById(clipId);
                // At least two keyframes are needed to span a time range. With fewer, the track is
                // still subscribed and null is returned.
                currentTrack = track;
                if (track != null){
                    currentTrack.KeyFrameAdded += OnChange;
                    currentTrack.KeyFrameRemoved += OnChange;
                    currentTrack.KeyFramesChanged += OnKeyFramesChanged;
                }
                if (track != null && track.RawKeyFrames.Count > 1){

                    // A null evaluator means the track's type does not match TSource, and no
                    // texture is built.
                    var evaluator = GetTrackEvaluator<TSource>(track);
                    if (evaluator != null){
                        float firstKeyFrameTime = (mode == Mode.ZeroToLast) ? 0.0f : track.RawKeyFrames[0].Time;
                        float lastKeyFrameTime = track.RawKeyFrames[track.RawKeyFrames.Count - 1].Time;
                        // The float product is truncated: ZeroToLast with a last keyframe at 2.5 s
                        // and 60 fps gives 150 samples, while FirstToLast from 1.0 s to 2.01 s
                        // gives (int)60.6 = 60.
                        int keyFrameCount = (int)(((lastKeyFrameTime - firstKeyFrameTime) * currentFramesPerSecond));
                        var trackToValues = new TDest[keyFrameCount];
                        for (int i = 0; i < keyFrameCount; i++){

                            // Each time is computed from the index, not accumulated, so rounding
                            // does not drift. Because the loop stops before keyFrameCount, the
                            // last keyframe's own time is not sampled: with 150 samples at 60 fps,
                            // the last sample is at 149/60 s.
                            float time = firstKeyFrameTime + i / currentFramesPerSecond;
                            trackToValues[i] = conversionFunc(evaluator.GetValue(time, PlayMode.Once));
                        }
                        // An immutable Direct3D 11 texture receives its contents when it is
                        // created, so the stream is needed only for the creation call and is
                        // disposed right after.
                        using (var stream = DataStream.Create<TDest>(trackToValues, true, true)){
                            currentClip = graphicsDevice.ResourceFactory.CreateImmutableTexture1d(
                                trackToValues.Length, 
                                format, 
                                stream);
                        }
                    }
                }
                // Cleared even when nothing was built, so a missing or unusable clip is not
                // searched for again on every call. The next attempt happens only when an input
                // changes or a keyframe event fires.
                reset = false;
            }
            return currentClip;
        }


        /// <summary>
        /// Same caching and sampling as the converting overload, but samples are stored as they
        /// are. The size of T must therefore match the format: float for R32, Vector2 for R32G32
        /// and Color4 for R32G32B32A32.
        /// </summary>
        private Texture1dReadView GetClipTexture<T>([Clip]Guid clipId, Format format, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60.0f) where T : struct
        {
            if (currentClipId != clipId || currentFramesPerSecond != framesPerSecond || mode != currentMode){
                reset = true;
                currentClipId = clipId;
                currentFramesPerSecond = framesPerSecond;
                currentMode = mode;
            }
            if (reset){
                Utilities.SafeDispose(ref currentClip);
                if (currentTrack != null) {
                    currentTrack.KeyFrameAdded -= OnChange;
                    currentTrack.KeyFrameRemoved -= OnChange;
                    currentTrack.KeyFramesChanged  -= OnKeyFramesChanged;
                }
                var track = this.clips.Timeline.FindTrackById(clipId);
                currentTrack = track;
                if (track != null){
                    currentTrack.KeyFrameAdded += OnChange;
                    currentTrack.KeyFrameRemoved += OnChange;
                    currentTrack.KeyFramesChanged += OnKeyFramesChanged;
                }
                if (track != null && track.RawKeyFrames.Count > 1){

                    var evaluator = GetTrackEvaluator<T>(track);
                    if (evaluator != null){

                        float firstKeyFrameTime = (mode == Mode.ZeroToLast) ? 0.0f : track.RawKeyFrames[0].Time;
                        float lastKeyFrameTime =  track.RawKeyFrames[track.RawKeyFrames.Count - 1].Time;
                    
                        int keyFrameCount = (int)(((lastKeyFrameTime - firstKeyFrameTime) * currentFramesPerSecond));

                        var trackToValues = new T[keyFrameCount];                    
                        for (int i = 0; i < keyFrameCount; i++){
                            float time = firstKeyFrameTime + i / currentFramesPerSecond;
                            trackToValues[i] = evaluator.GetValue(time ,PlayMode.Once);                        
                        }
                        using (var stream = DataStream.Create<T>(trackToValues, true, true)){
                            currentClip = graphicsDevice.ResourceFactory.CreateImmutableTexture1d(
                                trackToValues.Length, 
                                format, 
                                stream);
                        }
                    }
                }

                reset = false;
            }
            return currentClip;
        }

        [Metadata("flt.library.graphics.cliptotexture1d", "ClipToTexture", "Value", SubCategory = "", Author="daldetro")]
        [Operator(false)]
        public Texture1dReadView GetClipTextureValue([Clip]Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60.0f)
        {
            return GetClipTexture<float>(clipId, Format.R32_Float, mode, framesPerSecond);
        }

        [Metadata("flt.library.graphics.cliptotexture2d", "ClipToTexture", "Vector2", SubCategory = "", Author="daldetro")]
        [Operator(false)]
        public Texture1dReadView GetClipTextureVector2([Clip]Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60.0f)
        {
            return GetClipTexture<Vector2>(clipId, Format.R32G32_Float, mode, framesPerSecond);
        }

        [Metadata("flt.library.graphics.cliptotexture3d", "ClipToTexture", "Vector3", SubCategory = "", Author="daldetro")]
        [Operator(false)]
        public Texture1dReadView GetClipTextureVector3([Clip]Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60.0f)
        {
            // Each Vector3 sample becomes a Vector4 with W = 1, so every texel holds the four
            // floats that R32G32B32A32_Float expects.
            return GetClipTexture<Vector3, Vector4>(clipId, (v3) => new Vector4(v3, 1.0f), Format.R32G32B32A32_Float, mode, framesPerSecond);
        }

        /// <summary>
        /// The last ValueToVector3 parameters. The shared GetClipTexture cannot compare the
        /// conversion lambda, so changes to these are detected here.
        /// </summary>
        private float currentConstantValue;
        private bool currentIsXConstant;
        private bool currentIsYConstant;
        private bool currentIsZConstant;

        [Metadata("flt.library.graphics.cliptotexturevaluetoVector3", "ClipToTexture", "ValueToVector3", SubCategory = "", Author="daldetro")]
        [Operator(false)]
        public Texture1dReadView GetClipTextureValueToVector3([Clip]Guid clipId, float constantValue, bool isXConstant, bool isYConstant, bool isZConstant, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60.0f)
        {
            // A flagged axis takes constantValue and the others take the sample, with W = 1 from
            // UnitW: a sample of 0.5 with constantValue 2 and only Y flagged gives (0.5, 2, 0.5,
            // 1).
            Func<float, Vector4> toVector4 = f => { 
                Vector4 res = Vector4.UnitW; 
                res.X = isXConstant ? constantValue : f; 
                res.Y = isYConstant ? constantValue : f;
                res.Z = isZConstant ? constantValue : f;
                return res; 
            };

            // Forces a rebuild when the conversion changes, because GetClipTexture checks only
            // clip id, frame rate and mode. Without this, the texture would keep the old constant.
            if (constantValue != currentConstantValue || isXConstant != currentIsXConstant || isYConstant != currentIsYConstant || isZConstant != currentIsZConstant){
                reset = true;
                currentConstantValue = constantValue;
                currentIsXConstant = isXConstant;
                currentIsYConstant = isYConstant;
                currentIsZConstant = isZConstant;
            }

            return GetClipTexture<float, Vector4>(clipId, toVector4, Format.R32G32B32A32_Float, mode, framesPerSecond);
        }

        [Metadata("flt.library.graphics.cliptotexturecolor", "ClipToTexture", "Color", SubCategory = "", Author="daldetro")]
        [Operator(false)]
        public Texture1dReadView GetClipTextureColor([Clip]Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60.0f)
        {
            return GetClipTexture<Color4>(clipId, Format.R32G32B32A32_Float, mode, framesPerSecond);
        }

        /// <summary>
        /// The event handlers only set reset. The rebuild happens on the next node call, on the
        /// caller's thread.
        /// </summary>
        void OnKeyFramesChanged(object sender, EventArgs e)
        {
            reset = true;
        }
        void OnChange(object sender, Keyframe e)
        {
            reset = true;
        }

        /// <summary>
        /// Disposes the cached texture, so any view returned earlier by a node is no longer usable
        /// after this call.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref currentClip);
        }

        #endregion

    }

}
