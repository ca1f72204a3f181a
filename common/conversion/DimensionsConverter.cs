/*
 * Converts twips to pixels at a fixed 15 twips per pixel, so 1440 twips give 96 pixels.
 */
namespace si.renvilio.next.common.conversion
{
    public static class DimensionsConverter
    {
        private const double TWIPS_PER_PIXEL = 15;

        public static double TwipsToPixels(double twips)
        {
            return twips / TWIPS_PER_PIXEL;
        }
    }
}
