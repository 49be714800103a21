/*
 * A lightweight search row holding a card id and sort name.
 */
using com.zenvolia.ygorules.Data;

namespace com.zenvolia.ygorules.Data
{
  public class SearchCard
  {
    public long Id { get; set; }
    public string SortName { get; set; }
  }
}
