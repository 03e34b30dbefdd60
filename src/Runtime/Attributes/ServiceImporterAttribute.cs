/*
 * Data-free marker for classes, at most once per class; only its presence matters.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ServiceImporterAttribute : Attribute
    {
        public ServiceImporterAttribute()
        {
        }
    }
}
