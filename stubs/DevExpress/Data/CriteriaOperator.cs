// Stand-in for DevExpress.Data.Filtering.CriteriaOperator (DevExpress data library): Parse keeps
// the filter text; the stand-in grid filters nothing.
namespace DevExpress.Data.Filtering
{
    public class CriteriaOperator
    {
        private readonly string _criteria;

        private CriteriaOperator(string criteria)
        {
            _criteria = criteria;
        }

        public static CriteriaOperator Parse(string criteria)
        {
            return criteria == null ? null : new CriteriaOperator(criteria);
        }

        public override string ToString() => _criteria;
    }
}
