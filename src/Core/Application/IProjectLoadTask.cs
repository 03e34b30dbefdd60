/*
 * Loads into a Project from a Zio file system and a version, ordered by TaskOrder.
 */
using System;
using Zio;

namespace SeldaVik.Core.Application
{
    public interface IProjectLoadTask
    {
        LoadTaskOrder TaskOrder { get; }

        void Load(Project project, IFileSystem fileSystem, Version version);
    }
}
