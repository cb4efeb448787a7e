using System.Collections.Generic;

namespace Privivan.Risiko.ScreeningStrassen.UI
{
   /// <summary>
   /// The W/A diagram of a Stoerfall.
   /// </summary>
   public class Stoerfall
   {
      /// <summary>
      /// The summation curve as a step curve. Pairs with W below minW, or Ausmass below minAusmass
      /// or above maxAusmass (null: no bound) are left out; the rest are ordered by Ausmass, largest
      /// first, the W of equal Ausmass added, and C_k = W_1 + ... + W_k. The points are (A_1, C_1),
      /// then for each further k (A_k, C_(k-1)) and (A_k, C_k).
      /// </summary>
      public void GetTreppenkurve(IList<WAusmass> waList, double minW, double minAusmass, double? maxAusmass, out List<double> w, out List<double> a)
      {
         var summen = new SortedDictionary<double, double>(Comparer<double>.Create((x, y) => y.CompareTo(x)));
         foreach (WAusmass wa in waList)
         {
            if (wa.W < minW || wa.Ausmass < minAusmass || (maxAusmass.HasValue && wa.Ausmass > maxAusmass.Value))
            {
               continue;
            }

            double summe;
            summen.TryGetValue(wa.Ausmass, out summe);
            summen[wa.Ausmass] = summe + wa.W;
         }

         w = new List<double>();
         a = new List<double>();
         double c = 0;
         foreach (KeyValuePair<double, double> stufe in summen)
         {
            if (w.Count > 0)
            {
               a.Add(stufe.Key);
               w.Add(c);
            }

            c += stufe.Value;
            a.Add(stufe.Key);
            w.Add(c);
         }
      }
   }
}
