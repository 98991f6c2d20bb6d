/*
 * Data holder for a category that can nest under a parent category and reference a template.
 */
using System;

namespace ExcelVEOAddIn.Checklists
{
    class Category
    {
        public Guid Id;
        public String Name;
        public Category ParentCat;
        public Template Template;

    }
}
