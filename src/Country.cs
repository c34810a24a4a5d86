using UnityEngine;

/// <summary>
/// A country from CountryInfo, with its flag.
/// </summary>
public class Country
{
	public string countryName;
	public string isoCode;
	public Sprite flagImage;
}
