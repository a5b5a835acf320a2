/*
 * Ranks given by CheckComplexity, weakest first: Weak is 0, Best is 3.
 */
namespace Quavivel.PasswordGenerator.Model;

public enum PasswordStrength
{
    Weak,
    Medium,
    Strong,
    Best
}
