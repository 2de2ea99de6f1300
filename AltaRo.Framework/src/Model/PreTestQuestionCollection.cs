/*
 * Holds the ordered pre-test questions of a test as an observable, serializable list, with a
 * remember-answers flag that both constructors switch on. The ID field is excluded from
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Xpf.CodeView;
using DevExpress.Office;

namespace AltaRo.Framework.Model
{
    [Serializable()]
    public class PreTestQuestionCollection: ObservableCollection<PreTestQuestion>, ICloneable<PreTestQuestionCollection>
    {
        [NonSerialized]
        private long _id;
        public long ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public bool IsRememberAnswersEnabled
        {
            get;
            set;
        }

        public PreTestQuestionCollection() : base()
        {
            IsRememberAnswersEnabled = true;
        }

        public PreTestQuestionCollection(IEnumerable<PreTestQuestion> questions)
            : base()
        {
            foreach (var question in questions)
                Add(question);

            IsRememberAnswersEnabled = true;
        }

        public PreTestQuestionCollection Clone()
        {
            var qColl = new PreTestQuestionCollection()
            {                 
                IsRememberAnswersEnabled = this.IsRememberAnswersEnabled
            };
            if (this.Items.Any())
            {
                // The existing question objects are handed to AddRange without calling Clone on
                // them, and ID is not copied, so the copy's ID is 0.
                qColl.AddRange(this.Items);
            }
            return qColl;
        }
    }
}
