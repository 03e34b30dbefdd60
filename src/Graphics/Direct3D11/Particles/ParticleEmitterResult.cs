/*
 * Represents what one emitter run produced, as exactly one of four kinds: it did not run, a fixed
 * element count, a write view whose counter holds the count, or a buffer and byte offset holding
 * it. The private constructor leaves the static factory methods as the only way to build one, and
 * each sets the payload matching its kind along with the attributes that were written. Handle
 * passes the payload to the matching method of a result handler.
 */
using System;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// A proper result of a Particle Emitter. Can be a Static, Buffer and Counter
    /// </summary>
    public sealed class ParticleEmitterResult
    {
        /// <summary>
        /// Tells which payload field is set; Handle switches on it.
        /// </summary>
        public enum ResultType
        {
            DidNotRun,
            Static,
            UavCounter,
            Buffer
        }

        public sealed class DidNotRunResult
        {
        }

        public sealed class StaticResult
        {
            private readonly uint elementCount;

            public uint ElementCount => elementCount;

            public StaticResult(uint elementCount)
            {
                this.elementCount = elementCount;
            }
        }

        public sealed class UnorderedAccessViewResult
        {
            private readonly StructuredBufferWriteView view;
            public StructuredBufferWriteView UnorderedView => view;

            public UnorderedAccessViewResult(StructuredBufferWriteView view)
            {
                this.view = view;
            }
        }

        public sealed class BufferResult
        {
            private readonly Buffer buffer;
            
            private readonly int offset;

            public Buffer Buffer => buffer;

            public int Offset => offset;



            public BufferResult(Buffer buffer, int offset)
            {
                this.buffer = buffer;
                this.offset = offset;
            }
        }

        /// <summary>
        /// Only the payload matching resultType is assigned; the other three stay null.
        /// </summary>
        public StaticResult staticResult;
        private DidNotRunResult didNotRunResult;
        private UnorderedAccessViewResult uavResult;
        private BufferResult bufferResult;

        private ResultType resultType;
        /// <summary>
        /// Left at its default for DidNotRun results, which take no attributes.
        /// </summary>
        private ParticleAttribute writtenAttributes;


        public ResultType ResultKind => resultType;

        public ParticleAttribute WrittenAttributes => writtenAttributes;

        /// <summary>
        /// Private so results come only from the factories, which keep the kind and the payload in
        /// step.
        /// </summary>
        private ParticleEmitterResult()
        {
        }


        public static ParticleEmitterResult DidNotRun()
        {
            var res = new ParticleEmitterResult();
            res.didNotRunResult = new DidNotRunResult();
            res.resultType = ResultType.DidNotRun;
            return res;
        }

        public static ParticleEmitterResult Static(uint elementCount, ParticleAttribute writtenAttributes)
        {
            var res = new ParticleEmitterResult();
            res.staticResult = new StaticResult(elementCount);
            res.resultType = ResultType.Static;
            res.writtenAttributes = writtenAttributes;
            return res;
        }

        public static ParticleEmitterResult UnorderedView(StructuredBufferWriteView view, ParticleAttribute writtenAttributes)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));

            var res = new ParticleEmitterResult();
            res.uavResult = new UnorderedAccessViewResult(view);
            res.resultType = ResultType.UavCounter;
            res.writtenAttributes = writtenAttributes;
            return res;
        }

        public static ParticleEmitterResult Buffer(Buffer buffer, int offset, ParticleAttribute writtenAttributes)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));

            // Zero is accepted; only negative offsets are rejected.
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset), "offset must be greater than 0");

            var res = new ParticleEmitterResult();
            res.bufferResult = new BufferResult(buffer, offset);
            res.resultType = ResultType.Buffer;
            res.writtenAttributes = writtenAttributes;
            return res;
        }

        /// <summary>
        /// Each of the four kinds maps to one handler call; a kind outside the enum would fall
        /// through the switch and call nothing.
        /// </summary>
        internal void Handle(Direct3D11GraphicsContext context,
            IParticleEmitterResultHandler handler)
        {
            switch (resultType)
            {
                case ResultType.DidNotRun:
                    handler.HandleDidNotRun(context);
                    break;
                case ResultType.Static:
                    handler.HandleStaticResult(context,
                        staticResult.ElementCount);
                    break;
                case ResultType.UavCounter:
                    handler.HandleUavResult(context,
                        uavResult.UnorderedView);
                    break;
                case ResultType.Buffer:
                    handler.HandleBuffer(
                    context,
                        bufferResult.Buffer, bufferResult.Offset);
                    break;
            }
        }
    }
}
