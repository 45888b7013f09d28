public enum E_QueryType
{
	BestOf,
	AllDestinations,
	AllDestinationsCity,
	Favourites,
	Downloads
}
