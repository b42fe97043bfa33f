/*
 * Produces a JSON debug dump of this object's array fields. Serialize reflects over its public
 * fields and skips null and non-array values. It flattens each array with ArrayToString, keys the
 * text by the array type's name, and logs the MiniJSON output without returning it.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System.Reflection;

public class CreatedObjectVO {

	public Vector2[] meshPoints;
	public Color meshColor;
	public HingeJoint2D[] hingeJoints;
	public SpringJoint2D[] springJoints;

	/// <summary>
	/// Flattens any array into one string: for each element, its type name and a bar, then each
	/// public field's value followed by a comma.
	/// </summary>
	private string ArrayToString(object o)
	{
		System.Array arr = (System.Array) o;
		string outString = string.Empty;

		for(int i = 0, il = arr.Length; i < il; i++)
		{
			object obj = arr.GetValue(i);

			outString += obj.GetType().Name + "|";

			FieldInfo[] fields = obj.GetType().GetFields();

			foreach(FieldInfo info in fields)
			{
				outString += info.GetValue(obj).ToString() + ",";
			}

			MethodInfo[] methods = obj.GetType().GetMethods();

			foreach(MethodInfo info in methods)
			{
				FieldInfo[] methodFields = info.GetType().GetFields();

				if(methodFields.Length > 0)
				{
					outString += info.GetType().Name + "|";

					foreach(FieldInfo fInfo in methodFields)
					{
						outString += fInfo.GetValue(info).ToString() + ",";
					}
				}
			}
		}

		return outString;
	}

	public void Serialize()
	{
		Dictionary<string, string> metaData = new Dictionary<string, string>();

		FieldInfo[] myFields = this.GetType().GetFields();

		foreach(FieldInfo info in myFields)
		{
			object obj = info.GetValue(this);
			if(obj == null)
			{
				continue;
			}
			System.Type objType = obj.GetType();

			// Only arrays are recorded, so meshColor never appears in the output.
			if(objType.IsArray)
			{
				metaData.Add(objType.Name, ArrayToString(obj));
			}
		}

		string json = Json.Serialize(metaData);

		Debug.Log(json);
	}
}
