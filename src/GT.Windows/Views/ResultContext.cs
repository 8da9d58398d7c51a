/*
 * Bundles an exam attempt's raw data, passage details, rule changes and retry or next callbacks
 * into one object of public fields.
 */
using System;
using System.Collections.Generic;
using GT.Core.Models;
using GT.Core.Typing;
namespace GT.Windows.Views
{
    public sealed class ResultContext
    {
        public Exam Exam; public ExamVariant Variant;
        public string PassageTitle, PassageId, PassageCredit, Keyboard;
        public RawAttempt Raw; public DateTime? ReviewDate; public string HistoryId;
        /// <summary>
        /// Starts empty, so it is not null unless it is reassigned.
        /// </summary>
        public List<RuleChange> Rules = new List<RuleChange>();
        public Action OnRetry, OnNext;
    }
}
