public enum E_MediaType
{
	Video,
	Photo,
	Image = Photo
}
