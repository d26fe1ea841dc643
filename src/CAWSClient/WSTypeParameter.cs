namespace CAWSClient
{
	/// <summary>
	/// Parametry typu WSTypeParameter
	/// </summary>
	internal class WSTypeParameter
	{
		/// <summary>
		/// Konstruktor
		/// </summary>
		public WSTypeParameter(string a_Name, object a_Value)
		{
			// Name and Value are set only here and are read-only afterwards. Value may be any
			// object.
			m_Name=a_Name;
			m_Value=a_Value;
		}

		/// <summary>
		/// Název parametru
		/// </summary>
		public string Name
		{
			get{return m_Name;}
		}
		private string m_Name;


		/// <summary>
		/// Hodnota parametru
		/// </summary>
		public object Value
		{
			get{return m_Value;}
		}
		private object m_Value;

	}
}
