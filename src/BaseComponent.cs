/*
 * Components load from dictionary data by reflection: InitializeComponent hands the data to
 * FillFields, which sets each matching public instance field after ConvertValue has turned the raw
 * value into the field's type. ConvertValue recurses through arrays, lists, dictionaries and plain
 * classes, filling those classes with FillFields again. The other virtual hooks do nothing by
 * default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of the entity components. By default a component is loaded from its data by filling each
/// public field from the entry of the same name.
/// </summary>
public class BaseComponent : MonoBehaviour
{
    public virtual void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        if (componentData != null)
        {
            FillFields(this, componentData);
        }
    }

    public virtual void OnNewEntity()
    {
    }

    public virtual void OnLoadedFromPersistentData()
    {
    }

    public virtual void Describe()
    {
        DescribeFields();
    }

    public void DescribeFields()
    {
        foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            GameLog.debug(GetType().Name + "." + field.Name + " = " + field.GetValue(this));
        }
    }

    public EntityPersistentData EntityData
    {
        get { return gameObject.GetData(); }
    }

    public string GetEntityTemplateId()
    {
        return gameObject.GetEntityTemplateId();
    }

    public static void FillFields(object target, Dictionary<string, object> data)
    {
        foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object value;
            // Readonly fields, and fields with no key of the same name, keep their current value.
            if (!field.IsInitOnly && data.TryGetValue(field.Name, out value))
            {
                field.SetValue(target, ConvertValue(value, field.FieldType));
            }
        }
    }

    public static object ConvertValue(object value, Type type)
    {
        if (value == null)
        {
            // A null entry gives a value type its default, such as 0 or false, and a reference
            // type null.
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        // Values already of the right type pass through, except lists and dictionaries, whose
        // elements still need converting.
        if (type.IsInstanceOfType(value) && !(value is IList) && !(value is IDictionary))
        {
            return value;
        }
        if (type == typeof(string))
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        if (type.IsEnum)
        {
            // Enum names match ignoring case, and Enum.Parse also accepts a number written as
            // text.
            return Enum.Parse(type, value.ToString(), true);
        }
        if (type.IsPrimitive || type == typeof(decimal))
        {
            // Uses the invariant culture, so a double 3.0 becomes int 3 and the string "1.5"
            // becomes float 1.5 whatever the device locale.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        if (type == typeof(object))
        {
            return value;
        }
        IList list = value as IList;
        if (list != null && type.IsArray)
        {
            Array array = Array.CreateInstance(type.GetElementType(), list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                array.SetValue(ConvertValue(list[i], type.GetElementType()), i);
            }
            return array;
        }
        if (list != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList result = (IList)Activator.CreateInstance(type);
            foreach (object item in list)
            {
                result.Add(ConvertValue(item, type.GetGenericArguments()[0]));
            }
            return result;
        }
        Dictionary<string, object> dict = value as Dictionary<string, object>;
        if (dict != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
        {
            IDictionary result = (IDictionary)Activator.CreateInstance(type);
            foreach (KeyValuePair<string, object> pair in dict)
            {
                // Keys arrive as strings and are converted to the dictionary's key type, e.g. "2"
                // becomes int 2 for a Dictionary<int, T>.
                result[ConvertValue(pair.Key, type.GetGenericArguments()[0])] = ConvertValue(pair.Value, type.GetGenericArguments()[1]);
            }
            return result;
        }
        // Only plain classes with a parameterless constructor are built this way; Unity objects
        // are excluded.
        if (dict != null && type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
        {
            object result = Activator.CreateInstance(type);
            FillFields(result, dict);
            return result;
        }
        // Anything else falls back to the type's default, the same as a null entry.
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}
