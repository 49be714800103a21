/*
 * One card change record from the update service. UpdateType picks add, update or delete. Updates
 * apply only the fields named in UpdatedColumns, while adds copy every field. UpdateId is the
 * progress id saved once the record has been applied.
 */
using System;
using System.Collections.Generic;

namespace com.zenvolia.ygorules.Network
{
    public class Update
    {
        public long UpdateId { get; set; }

        public int CardId { get; set; }
        
        public int KonamiId { get; set; }

        public string CardNumber { get; set; }

        public string SortName { get; set; }

        public string CardName { get; set; }

        public string CardType { get; set; }

        public string Attribute { get; set; }

        public string Level { get; set; }

        public string Icon { get; set; }

        public string Atk { get; set; }

        public string Def { get; set; }

        public string CardText { get; set; }

        public string CardRulings { get; set; }

        public string YcsRulings { get; set; }

        /// <summary>
        /// Nullable, so a missing or null JSON value stays null instead of becoming false.
        /// </summary>
        public bool? CanBeUsed { get; set; }

        public int? Restricted { get; set; }

        public string ImageUrl { get; set; }

        public string PendulumText { get; set; }

        public string PendulumScales { get; set; }

        public List<CardColumn> UpdatedColumns { get; set; }

        public string UpdateType { get; set; }
    }
}
