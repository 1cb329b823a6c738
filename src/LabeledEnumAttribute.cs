/*
 * Attaches a display label to an enum field, which GetLabel reads back through reflection.
 */
using System;
using System.Reflection;

// Enumに付与して使用する属性名称の列挙用Attribute
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
public class LabeledEnumAttribute : Attribute
{
	private string label;
	
	public LabeledEnumAttribute(string label)
	{
		this.label = label;
	}
		
	// 属性からラベルを取得する
	public static string GetLabel(Enum value)
	{
		Type type = value.GetType();
		string attrName = Enum.GetName(type, value);
		LabeledEnumAttribute[] attrs = (LabeledEnumAttribute[])type.GetField(attrName).GetCustomAttributes(typeof(LabeledEnumAttribute), false);
		// A member without the attribute leaves attrs empty, so this index throws; a value with no
		// named member makes GetName return null before that.
		return attrs[0].label;
	}
}
