/*
 * Holds the converter factories in priority order and picks the first one that accepts a given
 * source and target type. The constructor sorts the supplied factories by ascending Priority. It
 * then keeps only those whose object-to-object CanConvert test does not throw, and logs each one
 * that does throw. CanConvert reports whether any kept factory accepts a pair, treating a throwing
 * factory as a no. GetConverter logs the request, builds the converter from the first factory that
 * accepts the pair, and logs any warning the converter carries. The static Registry property holds
 * one shared instance once a caller assigns it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Core;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// A registry of all converters loaded
    /// </summary>
    public class TypeConverterRegistry
    {
        public static TypeConverterRegistry Registry { get; set; }

        private readonly List<ITypeConverterFactory> converters;

        public IReadOnlyList<ITypeConverterFactory> Converters
        {
            get { return converters; }
        }

        private readonly ILogger logger;

        public TypeConverterRegistry(IEnumerable<ITypeConverterFactory> converters, ILogger logger)
        {
            if (converters == null) throw new ArgumentNullException("converters");
            if (logger== null) throw new ArgumentNullException("logger");

            this.converters = converters.ToList();
            // The sort is ascending, so a factory with priority 0 is asked before one with
            // priority 5. The First call in GetConverter depends on this order.
            this.converters.Sort(new DelegateComparer<ITypeConverterFactory>((f1, f2) => f1.Priority().CompareTo(f2.Priority())));
            this.logger = logger;

            var validatedConverters = new List<ITypeConverterFactory>();

            for (int i = 0; i < this.converters.Count; i++)
            {
                try
                {
                    // The result is ignored. The call only checks that the factory can answer
                    // without throwing.
                    this.converters[i].CanConvert(typeof(object), typeof(object));
                    validatedConverters.Add(this.converters[i]);
                }
                catch(Exception e)
                {
                    this.logger.Log(NotificationSeverity.Error, "This converter failed to perform test");
                    this.logger.Log(NotificationSeverity.Error, this.converters[i].GetType().ToString());
                    this.logger.Log(NotificationSeverity.Error, e.Message);
                }
            }


            // The field now refers to the filtered list, so the Converters property exposes only
            // the factories that passed the test.
            this.converters = validatedConverters;
        }

        public bool CanConvert(Type from, Type to)
        {
            for (int i = 0; i < this.converters.Count; i++)
            {
                try
                {
                    // A factory that throws is skipped, and the search moves on to the next one.
                    if (converters[i].CanConvert(from, to))
                        return true;

                }
                catch
                {
                }
                
            }
            return false;
        }

        public ITypeConverter GetConverter(Type from, Type to)
        {

            string fromName = from.Name;
            if (from.IsGenericType)
            {
                // Only the first generic argument is named. For example, Dictionary<string, int>
                // is logged as Dictionary`2 of String.
                fromName += " of " + from.GetGenericArguments()[0].Name;
            }

            string toName = to.Name;
            if (to.IsGenericType)
            {
                toName += " of " + to.GetGenericArguments()[0].Name;
            }

            logger.Log(NotificationSeverity.Debug, string.Format("Creating Converter from {0} to {1}", fromName, toName));

            // Unlike CanConvert, this lets factory exceptions propagate. First throws
            // InvalidOperationException when no factory accepts the pair, so calling CanConvert
            // beforehand avoids that.
            var converter = converters.Where(tc => tc.CanConvert(from, to)).First().CreateConverter(from, to);

            if (converter.Warning)
            {
                logger.Log(NotificationSeverity.Warning, converter.WarnMessage);
            }

            return converter;
        }

    }
}
