/*
 * Evaluates the JavaScript expressions of page formulas (GETDATA.getCalFormula) with Jint; the
 * result is the value's JavaScript text (as String(value) gives it).
 */
using Jint;
using Jint.Runtime;

namespace zentevio
{
    public static class odreEvalBase
    {
        public static object jsEval(string expression)
        {
            return TypeConverter.ToString(new Engine().Execute(expression).GetCompletionValue());
        }
    }
}
