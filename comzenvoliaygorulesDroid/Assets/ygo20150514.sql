-- Card database of the app, built into Assets/ygo20150514.mp3 (a SQLite file) by the build.
-- Every card here is invented; none is a real card's text.
PRAGMA user_version = 14;

CREATE TABLE Card (
    _id INTEGER PRIMARY KEY,
    KonamiId INTEGER NOT NULL DEFAULT 0,
    CardNumber TEXT,
    SortName TEXT,
    CardName TEXT,
    CardType TEXT,
    Attribute TEXT,
    Level TEXT,
    Icon TEXT,
    ATK TEXT,
    DEF TEXT,
    CardText TEXT,
    CardRulings TEXT,
    YcsRulings TEXT,
    CanBeUsed BOOLEAN,
    Restricted INTEGER,
    ImageUrl TEXT,
    PendulumText TEXT,
    PendulumScales TEXT
);

CREATE TABLE db_info (
    version TEXT,
    LatestId INTEGER,
    LatestYcsId INTEGER,
    Activated INTEGER
);

INSERT INTO db_info (version, LatestId, LatestYcsId, Activated) VALUES ('2015-05-14', 0, 0, 0);

INSERT INTO Card VALUES (1, 90001, 'AZL-001 GLM-014', 'Azure Lantern Drake', 'Azure Lantern Drake', 'Dragon/Effect', 'LIGHT', '7', NULL, '2500', '2000',
    'Once per turn: you can light one lantern.<br>It cannot be targeted while a lantern burns.',
    '1. Lighting a lantern does not start a chain.<br>2. If "Mirror of Quiet Tides" is face-up, the lantern stays lit.',
    '[YCS Spring] A lantern lit during the Battle Phase stays lit.', 1, 1, '(default)', NULL, NULL);

INSERT INTO Card VALUES (2, 90002, 'EMB-003', 'Ember Fox Familiar', 'Ember Fox Familiar', 'Beast/Effect', 'FIRE', '3', NULL, '1200', '800',
    'When this card is summoned: draw one card.',
    '1. The draw is mandatory.<br>2. You can chain "Azure Lantern Drake" to the draw.',
    NULL, 1, NULL, 'http://localhost:8765/app/Ember Fox Familiar.jpg', NULL, NULL);

INSERT INTO Card VALUES (3, 90003, 'MQT-010', 'Mirror of Quiet Tides', 'Mirror of Quiet Tides', 'Spell', NULL, NULL, 'Continuous', NULL, NULL,
    'Each player''s tide rises by one at each end phase.',
    '1. Copying "Azure Lantern Drake" copies its lantern too.<br>2. A second "Mirror of Quiet Tides" does not stack.',
    '[YCS Autumn] A copy of "Azure Lantern Drake" keeps the lantern when the Mirror leaves.', 1, 2, NULL, NULL, NULL);

INSERT INTO Card VALUES (4, 90004, 'SHO-020', 'Shattered Oath', 'Shattered Oath', 'Trap', NULL, NULL, NULL, NULL, NULL,
    'Negate one oath.<p>Then break it.',
    '1. This card can negate "The ''Hollow'' Crown".', NULL, 1, 0, NULL, NULL, NULL);

INSERT INTO Card VALUES (5, 90005, 'PSD-005', 'Pendulum Sage of Dawn', 'Pendulum Sage of Dawn', 'Spellcaster/Pendulum/Effect', 'LIGHT', '4', NULL, '1500', '1500',
    'The sage greets each dawn.', '1. The scale does not change when the sage moves.', NULL, 1, NULL, '(default)',
    'Once per turn: you can raise this card''s scale by one until the end phase.', '3/3');

INSERT INTO Card VALUES (6, 90006, 'THC-001', 'Hollow Crown, The', 'The "Hollow" Crown', 'Spell', NULL, NULL, 'Equip', NULL, NULL,
    'Equip only to a king. The king cannot attack.',
    '1. Only one crown can be worn at a time.', NULL, 0, NULL, NULL, NULL, NULL);
