/*
 * Stand-in for the parser generator runtime (namespace Tools) that src/yysyntax.cs derives from,
 * which can't be had here: the three types the generated class names, with Action's default of no
 * semantic action.
 */
namespace Tools
{
    public class Parser
    {
    }

    public class SYMBOL
    {
    }

    public class Symbols
    {
        public virtual object Action(Parser yyq, SYMBOL yysym, int yyact)
        {
            return null;
        }
    }
}
