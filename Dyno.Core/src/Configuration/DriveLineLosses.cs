/*
 * Holds one process-wide loss polynomial in a static field. SetLossesData either fits a cubic to a
 * table of X/Y points or takes coefficients directly, Clear resets it, and GetPolynomial returns
 * the current instance.
 */
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using MathNet.Numerics;

namespace Dyno.Core.Configuration;

public class DriveLineLosses
{
    private static Polynomial _polynomial = new();

    public static Polynomial GetPolynomial()
    {
        return _polynomial;
    }

    public static void Clear()
    {
        _polynomial = new Polynomial();
    }

    public static void SetLossesData(InterpolationDataTable lossesTable)
    {
        double[] xData = lossesTable.Select(x => (double)x.X).ToArray();
        double[] yData = lossesTable.Select(x => (double)x.Y).ToArray();

        // Order 3 gives four coefficients, lowest power first, solved by QR decomposition.
        _polynomial = new Polynomial(Fit.Polynomial(xData, yData, 3, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR));
    }

    public static void SetLossesData(double[] coefficients)
    {
        _polynomial = new Polynomial(coefficients);
    }

}
