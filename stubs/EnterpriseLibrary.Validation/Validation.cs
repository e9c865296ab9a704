// Stand-in for Microsoft.Practices.EnterpriseLibrary.Validation, which no package registry here
// serves. It holds only the members that this library calls, written from those calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    /// <summary>
    /// How FindAll treats the tags it is given.
    /// </summary>
    public enum TagFilter
    {
        Include
    }

    /// <summary>
    /// One validation failure: its message, key and tag.
    /// </summary>
    public class ValidationResult
    {
        public ValidationResult(string message, object target, string key, string tag, object validator)
        {
            Message = message;
            Key = key;
            Tag = tag;
        }

        public string Message { get; private set; }

        public string Key { get; private set; }

        public string Tag { get; private set; }
    }

    /// <summary>
    /// A set of validation results; valid while it holds none.
    /// </summary>
    public class ValidationResults : IEnumerable<ValidationResult>
    {
        private readonly List<ValidationResult> results = new List<ValidationResult>();

        public bool IsValid
        {
            get { return results.Count == 0; }
        }

        public int Count
        {
            get { return results.Count; }
        }

        public void AddResult(ValidationResult validationResult)
        {
            results.Add(validationResult);
        }

        /// <summary>
        /// Returns the results whose tag is one of the given tags.
        /// </summary>
        public ValidationResults FindAll(TagFilter filter, params string[] tags)
        {
            var found = new ValidationResults();
            foreach (var result in results)
            {
                if (Array.IndexOf(tags, result.Tag) >= 0)
                {
                    found.AddResult(result);
                }
            }
            return found;
        }

        public IEnumerator<ValidationResult> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
