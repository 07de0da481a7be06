/*
 * Supplies a parser action handler whose switch has no cases, so it yields null.
 */
#define _YACC_PARSER
using System;
using Tools;
namespace WelnoRel.SAMS.CABusinessLogicLayer {
  [Serializable]
  public partial class yysyntax:Symbols {
public override System.Object Action(Parser yyq,
 SYMBOL yysym,int yyact) {
  switch(yyact) {
  }
  // Reached for every yyact value, because the switch above matches none.
  return null;
}
  }//yyclass
}//namespace
