/*
 * Holds the Evrolix field names the controller looks up in each hit. The "hit.teaser." entries are
 * the teaser forms of the plain "_str.evvitor" name and description fields.
 */
namespace Evvitor.Service.SearchProxy.Evrolix.Constants
{
  public class EvrolixKeys
  {
    public const string HIT_TEASER_BODY = "hit.teaser._str.body";
    public const string HIT_TEASER_DESCRIPTION = "hit.teaser._str.evvitor.description";
    public const string HIT_TEASER_NAME = "hit.teaser._str.evvitor.name";
    public const string EVVITOR_DESCRIPTION = "_str.evvitor.description";
    public const string EVVITOR_NAME = "_str.evvitor.name";
  }
}
