/*
 * Contract for the card database: create or recreate it, fetch, search, add, update and delete
 * cards, gather rulings from other cards, and read or write its info record.
 */
using System.Collections.Generic;
using com.zenvolia.ygorules.Data;

namespace com.zenvolia.ygorules.Dependencies
{
    public interface ICreateDatabase
    {
        void Create();
        void Recreate();
        Card GetCard(long id);
        List<Card> GetAllCards();
        List<SearchCard> SearchCards(string sql, string searchText);
        void Add(Card card);
        void Update(Card card);
        void Delete(Card card);
        string GetExtraRulings(Card card, bool ycsRulings);
        void Update(DatabaseInfo dbInfo);
        DatabaseInfo GetDatabaseInfo();

    }
}
