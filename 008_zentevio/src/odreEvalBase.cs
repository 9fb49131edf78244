/*
 * Evaluates the JavaScript expressions of page formulas (GETDATA.getCalFormula) with Jint.
 */
using Jint;

namespace zentevio
{
    public static class odreEvalBase
    {
        public static object jsEval(string expression)
        {
            return new Engine().Execute(expression).GetCompletionValue().ToObject();
        }
    }
}
