namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    public class CiscoConditionalOperatorsControl
    {
        /// <summary>
        /// Evaluates a condition such as TATOF: T and F are the operands, A is and, O is or, and
        /// and binds before or.
        /// </summary>
        public bool BooleanConditionChecker(string sCondition)
        {
            foreach (string sAndTerm in sCondition.Split('O'))
            {
                if (sAndTerm.Replace("A", "").Trim('T') == "")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
