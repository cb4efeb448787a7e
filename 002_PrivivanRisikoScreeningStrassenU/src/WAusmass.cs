namespace Privivan.Risiko.ScreeningStrassen.UI
{
   /// <summary>
   /// One point of a W/A diagram: a frequency per year (W) and its extent (Ausmass).
   /// </summary>
   public class WAusmass
   {
      private readonly double _w;
      private readonly double _ausmass;

      public WAusmass(double w, double ausmass)
      {
         _w = w;
         _ausmass = ausmass;
      }

      public double W
      {
         get { return _w; }
      }

      public double Ausmass
      {
         get { return _ausmass; }
      }
   }
}
