public enum E_GalleryStyle
{
	Thumb,
	VideoDetail,
	Image = Thumb
}
