/*
 * Gets and sets a value on a target passed with each call, so one provider can serve many
 * instances.
 */
using System.Runtime.CompilerServices;

namespace Newtonsoft.Json.Serialization
{
    public interface IValueProvider
    {
        void SetValue(object target, object value);
        object GetValue(object target);
    }
}
