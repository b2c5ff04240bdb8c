/*
 * Declares an empty DAIndepotQuery class with no members.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.FormQuery.DataAccess
{
    public class DAIndepotQuery
    {
    }
}
