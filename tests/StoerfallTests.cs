/*
 * Tests Stoerfall.GetTreppenkurve, which turns (W, Ausmass) pairs into a staircase curve: pairs
 * outside the given limits are dropped, then W is summed from the largest Ausmass downwards. Each
 * distinct Ausmass appears twice, once with the sum so far and once with the new sum.
 */
using System.Collections.Generic;
using Privivan.Risiko.ScreeningStrassen.UI;
using Xunit;

namespace Privivan.Tests
{
  public class StoerfallTests
  {
    private static void Treppenkurve(double minW, double minAusmass, double? maxAusmass, out List<double> w, out List<double> a, params double[] paare)
    {
      var waList = new List<WAusmass>();
      // The params array alternates W and Ausmass, so it must have an even length.
      for (int i = 0; i < paare.Length; i += 2)
      {
        waList.Add(new WAusmass(paare[i], paare[i + 1]));
      }
      new Stoerfall().GetTreppenkurve(waList, minW, minAusmass, maxAusmass, out w, out a);
    }

    [Fact]
    public void Treppenkurve_summiert_vom_groessten_Ausmass_an()
    {
      List<double> w, a;
      // Ordered by Ausmass: 0.5 gives 2e-6; the two 0.2 pairs merge into one step from 2e-6 to
      // 2e-6+1e-6+3e-6=6e-6.
      Treppenkurve(1e-20, 1e-20, null, out w, out a, 1e-6, 0.2, 2e-6, 0.5, 3e-6, 0.2);
      Assert.Equal(new[] { 0.5, 0.2, 0.2 }, a);
      Assert.Equal(new[] { 2e-6, 2e-6, 6e-6 }, w);
    }

    [Fact]
    public void Treppenkurve_laesst_Paare_ausserhalb_der_Grenzen_weg()
    {
      List<double> w, a;
      // 5e-7 is below minW, 0.05 below minAusmass and 0.9 above maxAusmass, so these are dropped;
      // the limits include their bounds, so 0.6 and 0.1 stay.
      Treppenkurve(1e-6, 0.1, 0.6, out w, out a, 5e-7, 0.3, 1e-6, 0.05, 1e-6, 0.9, 2e-6, 0.6, 4e-6, 0.1);
      Assert.Equal(new[] { 0.6, 0.1, 0.1 }, a);
      Assert.Equal(new[] { 2e-6, 2e-6, 6e-6 }, w);

      Treppenkurve(1e-20, 1e-20, null, out w, out a);
      Assert.Empty(w);
      Assert.Empty(a);
    }
  }
}
