/*
 * Wraps one node of an already parsed JSON tree, held as either a List<object> array or a
 * Dictionary<string, object> object. getValue and its Int and String variants return scalars,
 * while get wraps a nested array or object in a new JSONElement over the same collection, so
 * callers walk the tree one step at a time; dump logs every leaf recursively.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

public class JSONElement {
	public List<object> list;
	public Dictionary<string, object> kv;
	public JSONElement(){
		
	}

	/// <summary>
	/// Any other value, null included, leaves both fields unset, so isList and isObject both return
	/// false.
	/// </summary>
	public void setJson(object v){
		if (v is List<object>) {
			List<object> array = (List<object>)v;
			setList(array);
		}
		else if(v is Dictionary<string, object>){
			Dictionary<string,object> hash=(Dictionary<string,object>)v;
			setHash(hash);
		}
	}

	public void setList(List<object> list){
		this.list = list;
	}
	public void setHash(Dictionary<string,object> kv){
		this.kv=kv;
	}

	public bool isList(){
		return (list != null);
	}
	public bool isObject(){
		return (kv != null);
	}

	/// <summary>
	/// Anything that is not a list counts as an object, so with neither field set this throws
	/// NullReferenceException.
	/// </summary>
	public int getCount(){
		int count = 0;
		if (isList ()) {
			count=list.Count;
		} else {
			count=kv.Count;
		}
		return count;
	}

	public Dictionary<string, object> getHash(){
		return kv;
	}

	public List<string> getKeys(){
		List<string> keys = new List<string> ();
		foreach(KeyValuePair<string, object> entry in this.getHash ()) {
			keys.Add(entry.Key);
		}
		
		return keys;
	}


	public bool hasKey(string key){
		return this.getKeys ().Contains (key);
	}

	/// <summary>
	/// A missing key yields null, which getValueInt turns into 0 and getValueString throws
	/// NullReferenceException on.
	/// </summary>
	public object getValue(string key){
		if (!this.isObject ()) {
			throw new System.InvalidOperationException();
		}
		
		object value = null;
		if (kv.ContainsKey(key)) {
			value = kv [key];
		}
		
		return value;
	}
	public int getValueInt(string key){
		return System.Convert.ToInt32( this.getValue (key));
	}
	
	public string getValueString(string key){
		return this.getValue(key).ToString();
	}

	public object getValue(int index){

		object value =list [index];
		
		return value;
	}
	public int getValueInt(int key){
		
		return System.Convert.ToInt32( this.getValue (key));
		
	}
	
	public string getValueString(int key){
		
		// A cast rather than ToString, so a number at this index throws InvalidCastException.
		return (string)this.getValue(key);
	}

	public JSONElement get(string key){
		// A missing key throws KeyNotFoundException here, and a scalar value throws
		// InvalidOperationException.
		object value = kv[key];
		
		if (value is List<object>) {
			List<object> array = (List<object>)value;
			JSONElement json = new JSONElement();
			json.setList(array);

			return json;
		}
		else if(value is Dictionary<string, object>){
			Dictionary<string,object> hash=(Dictionary<string,object>)value;
			JSONElement json = new JSONElement();
			json.setHash(hash);
			return json;
		}
		
		throw new System.InvalidOperationException();
	}

	public JSONElement get(int index){
		object value=null;

		if (isList ()) {
			// An index at or past Count yields null; a negative one reaches list[index] and
			// throws.
			if(index<list.Count){
				value = list[index];
			}
		} else {
			// On an object the index is looked up as its decimal string, so get(2) reads key "2".
			string indexkey= index.ToString();
			if(kv.ContainsKey(indexkey)){
				value = kv[index.ToString()];
			}
		}

		if (value is List<object>) {
			List<object> array = (List<object>)value;
			JSONElement json = new JSONElement();
			json.setList(array);

			return json;
		}
		else if(value is Dictionary<string, object>){
			Dictionary<string,object> hash=(Dictionary<string,object>)value;
			JSONElement json = new JSONElement();
			json.setHash(hash);
			return json;
		}

		return null;
	}

	public void dump(){
		if (this.isList ()) {
			dumpList (list);
		} else {
			dumpDictionary(kv);
		}
	}

	void dumpDictionary(Dictionary<string, object> hash){
		foreach (string k in hash.Keys) {
			if(hash[k] is List<object>){
				List<object> childArray=(List<object>)hash[k];
				dumpList(childArray);
			}
			else if(hash[k] is Dictionary<string, object>){
				Dictionary<string, object> childHash=(Dictionary<string, object>)hash[k];
				dumpDictionary(childHash);
			}
			else{
				// Only leaves are logged with their key; keys that hold nested containers are not
				// printed.
				Debug.Log(" "+k+"=>"+hash[k]);
			}
				
		}
	}

	void dumpList(List<object> array){
		foreach (object n in array) {
			if(n is List<object>){
				List<object> childArray=(List<object>)n;
				dumpList(childArray);
			}else if(n is Dictionary<string, object>){

				Dictionary<string,object> childHash=(Dictionary<string,object>)n;
				dumpDictionary(childHash);
			}else{
				Debug.Log(n);
			}
		}
	}
}
