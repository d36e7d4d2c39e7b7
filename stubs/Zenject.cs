/*
 * Stand-in for the parts of Zenject's API that the project uses: the [Inject] attribute and a
 * container that binds instances and fills an object's [Inject] fields by type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InjectAttribute : Attribute
    {
    }

    public class DiContainer
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public void BindInstance<T>(T instance)
        {
            _instances[typeof(T)] = instance;
        }

        /// <summary>
        /// Fills every [Inject] field of the object and of its base classes, private readonly ones
        /// included, with the instance bound to the field's type.
        /// </summary>
        public void Inject(object injectable)
        {
            const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = injectable.GetType(); type != null; type = type.BaseType) {
                foreach (FieldInfo field in type.GetFields(kFlags)) {
                    if (!field.IsDefined(typeof(InjectAttribute))) {
                        continue;
                    }
                    if (!_instances.TryGetValue(field.FieldType, out object instance)) {
                        throw new InvalidOperationException($"Nothing is bound to {field.FieldType} for {type}.{field.Name}");
                    }
                    field.SetValue(injectable, instance);
                }
            }
        }
    }
}
