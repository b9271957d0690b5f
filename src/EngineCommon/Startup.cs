/*
 * Gives a window the fixed title that marks it as an evaluation.
 */
using System.Windows;

namespace EngineCommon
{
    public static class Startup
    {
        public static void setEvaluationTitle(Window window)
        {
            window.Title = "GameChat (evaluation)";
        }
    }
}
