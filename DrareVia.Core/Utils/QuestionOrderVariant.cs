/*
 * Chooses whether questions are asked in random order or by subject.
 */
using System;
namespace DrareVia.Core.Utils
{
    public enum QuestionOrderVariant
    {
        Random,
        BySubject
    }
}
