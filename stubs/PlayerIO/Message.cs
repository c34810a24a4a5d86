// Stand-in for Player.IO's Message: a type string plus typed entries, read back by index with the
// exact type they were added with (as the real client does, a wrong type throws).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PlayerIOClient
{
	public class Message
	{
		readonly List<object> values = new List<object>();

		public string Type { get; private set; }

		public int Count
		{
			get { return values.Count; }
		}

		Message(string type)
		{
			Type = type;
		}

		public static Message Create(string type, params object[] parameters)
		{
			Message m = new Message(type);
			m.Add(parameters);
			return m;
		}

		public void Add(params object[] parameters)
		{
			if (parameters == null)
			{
				return;
			}
			foreach (object p in parameters)
			{
				if (!(p is string || p is int || p is uint || p is long || p is ulong || p is bool || p is float || p is double || p is byte[]))
				{
					throw new ArgumentException("Message " + Type + ": entries can't be of type " + (p == null ? "null" : p.GetType().Name));
				}
				values.Add(p);
			}
		}

		internal object this[int index]
		{
			get { return values[index]; }
		}

		T Get<T>(uint index)
		{
			if (index >= values.Count)
			{
				throw new IndexOutOfRangeException("Message " + Type + " has no entry " + index + " (count " + values.Count + ")");
			}
			if (!(values[(int)index] is T))
			{
				throw new InvalidCastException("Message " + Type + " entry " + index + " is a " + values[(int)index].GetType().Name + ", not a " + typeof(T).Name);
			}
			return (T)values[(int)index];
		}

		/// <summary>
		/// The real Message also has getters for uint, long, ulong and byte[] entries. This stub
		/// has none, so such entries that Add accepts can only be read here through the internal
		/// indexer.
		/// </summary>
		public string GetString(uint index) { return Get<string>(index); }
		public int GetInt(uint index) { return Get<int>(index); }
		public bool GetBoolean(uint index) { return Get<bool>(index); }
		public float GetFloat(uint index) { return Get<float>(index); }
		public double GetDouble(uint index) { return Get<double>(index); }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("msg.Type= " + Type + ", " + values.Count + " entries");
			for (int i = 0; i < values.Count; i++)
			{
				sb.Append("\n  [" + i + "] " + values[i].GetType().Name + " = " + Convert.ToString(values[i], CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}
	}
}
