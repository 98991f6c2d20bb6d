/*
 * Data holder for a question: its text, type, input and criteria strings, plus a reference to its
 * category.
 */
using System;

namespace ExcelVEOAddIn.Checklists
{
    class Question
    {
        public Guid Id;
        public String Text;
        public String Type;
        public String Input;
        public String Criteria;
        public Category Category;
        public Question(){
        }

    }
}
