/*
 * Reads typed settings from PropertyMetadata's optional attributes. Each method checks a fixed
 * series of stored forms and falls back to a default when none is present. WithOptionalAttribute
 * stores an attribute and returns the same metadata, so calls can be chained.
 */
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Extension methods adding utility to pin descriptor
    /// </summary>
    [ComVisible(false)]
    public static class PropertyMetadataextensionMethods
    {
        public static PropertyMetadata WithOptionalAttribute<TAttribute>(this PropertyMetadata metadata, TAttribute attribute)
        {
            // Replaces any stored attribute of the same runtime type; otherwise the attribute is
            // added as a new entry.
            metadata.SetOptionalAttribute(attribute);
            return metadata;
        }

        /// <summary>
        /// Returns the BoolBehaviour
        /// </summary>
        /// <returns></returns>
        public static BoolBehaviour GetBoolBehaviour(this PropertyMetadata metadata)
        {
            BoolBehaviour behaviour = BoolBehaviour.Toggle;

            // A stored BoolBehaviour value wins, then an IBoolBehaviour provider, then a
            // BoolBehaviourAttribute; if none is stored, the result stays Toggle.
            if (metadata.HasOptionalAttribute<BoolBehaviour>())
            {
                behaviour = metadata.GetOptionalAttribute<BoolBehaviour>();
            }
            else if (metadata.HasOptionalAttribute<IBoolBehaviour>())
            {
                behaviour = metadata.GetOptionalAttribute<IBoolBehaviour>().Behaviour;
            }
            else if (metadata.HasOptionalAttribute<BoolBehaviourAttribute>())
            {
                behaviour = metadata.GetOptionalAttribute<BoolBehaviourAttribute>().Behaviour;
            }
            return behaviour;
        }

        public static StringType GetStringType(this PropertyMetadata metadata)
        {
            // Uses the same order as GetBoolBehaviour: a direct StringType value, then
            // IStringType, then StringTypeAttribute, and otherwise StringType.String.
            StringType boolBehaviour = StringType.String;
            if (metadata.HasOptionalAttribute<StringType>())
            {
                boolBehaviour = metadata.GetOptionalAttribute<StringType>();
            }
            else if (metadata.HasOptionalAttribute<IStringType>())
            {
                boolBehaviour = metadata.GetOptionalAttribute<IStringType>().StringType;
            }
            else if (metadata.HasOptionalAttribute<StringTypeAttribute>())
            {
                boolBehaviour = metadata.GetOptionalAttribute<StringTypeAttribute>().StringType;
            }
            return boolBehaviour;
        }

        public static ILimit<T> GetLimit<T>(this PropertyMetadata metadata)
        {
            // Returns null when neither an ILimit<T> nor a Limit<T> is stored. T must match
            // exactly, so a Limit<float> is not found when T is double.
            ILimit<T> limit = null;
            if(metadata.HasOptionalAttribute<ILimit<T>>())
            {
                limit = metadata.GetOptionalAttribute<ILimit<T>>();
            }
            else if (metadata.HasOptionalAttribute<Limit<T>>())
            {
                limit = metadata.GetOptionalAttribute<Limit<T>>();
            }

            return limit;
        }
    }
}
