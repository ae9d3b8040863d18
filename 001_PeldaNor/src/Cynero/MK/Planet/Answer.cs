/*
 * One selectable answer; IsValid marks the correct choice within a question.
 */
using System;

namespace Cynero.MK.Planet
{
    [Serializable]
    public class Answer
    {
        public string Id;
        public string Text;
        public bool IsValid;
    }
}
