/*
 * Helpers that wrap delegates or IGraphicsCommand objects in a GraphicsCommand or group with an
 * empty Id and hand it to an encoder's PushCommand or PushGroup.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public static class IGraphicsCommandEncoderExtensions
    {
        public static void PushBaseCommand(this IGraphicsCommandEncoder encoder, IGraphicsCommand command)
        {
            // The command's Execute method becomes the task, so the delegate keeps the command
            // object reachable for as long as the encoder holds the GraphicsCommand.
            var c = new GraphicsCommand()
            {
                Id = Guid.Empty,
                Name = command.Name,
                Task = command.Execute
            };

            encoder.PushCommand(ref c);
        }

        public static void PushGroupNameOnly(this IGraphicsCommandEncoder encoder, String name)
        {
            GraphicsCommandGroup commandGroup = new GraphicsCommandGroup(Guid.Empty, name);
            encoder.PushGroup(ref commandGroup);
        }

        public static void EnqueueRenderCommandDelegate(this IGraphicsCommandEncoder encoder, String name, GraphicsCommandDelegate action)
        {
            GraphicsCommand c = new GraphicsCommand()
            {
                Id = Guid.Empty,
                Name = name,
                Task = action
            };

            encoder.PushCommand(ref c);
        }

        public static T EnqueueReadbackTask<T>(this IGraphicsCommandEncoder encoder, String name, Func<Direct3D11GraphicsContext, T> func)
        {
            // The captured result is only filled in if the encoder runs the task inside
            // PushCommand, as the immediate encoders do; a queued encoder stores the command and
            // returns, so this method then returns default(T), for example 0 for an int.
            T result = default(T);

            GraphicsCommand command = new GraphicsCommand()
            {
                Id = Guid.Empty,
                Name = name,
                Task = ctx => result = func(ctx)
            };

            encoder.PushCommand(ref command);

            return result;
        }

        public static void EnqueueReadbackCommand(this IGraphicsCommandEncoder encoder, String name, Action<Direct3D11GraphicsContext> action)
        {
            GraphicsCommand c = new GraphicsCommand()
            {
                Id = Guid.Empty,
                Name = name,
                Task = ctx => action(ctx)
            };

            encoder.PushCommand(ref c);
        }
    }
}
