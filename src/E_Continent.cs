public enum E_Continent
{
	All,
	Europe,
	America,
	Asia,
	Australia,
	Africa
}
