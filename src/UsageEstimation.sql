-- The product's tables for usage estimation setup. Key 1 of UsageEstimateRuleGroup is the root
-- group: top-level groups have it as their parent, and no stored rule gets key 1.
CREATE TABLE UsageEstimateRuleGroup (
    UsageEstimateRuleGroupKey     INTEGER PRIMARY KEY AUTOINCREMENT,
    UsageEstimateRuleGroupID      TEXT,
    Description                   TEXT,
    ParentGroupKey                INTEGER REFERENCES UsageEstimateRuleGroup (UsageEstimateRuleGroupKey),
    ConditionFormulaKey           INTEGER NOT NULL DEFAULT 0,
    DefaultEstimateFormulaKey     INTEGER NOT NULL DEFAULT 0,
    HighConditionFormulaKey       INTEGER NOT NULL DEFAULT 0,
    HighDefaultEstimateFormulaKey INTEGER NOT NULL DEFAULT 0
);

INSERT INTO UsageEstimateRuleGroup (UsageEstimateRuleGroupKey) VALUES (1);

CREATE TABLE UsageEstimateRule (
    UsageEstimateRuleKey        INTEGER PRIMARY KEY AUTOINCREMENT,
    UsageEstimateRuleID         TEXT NOT NULL,
    UsageEstimateRuleGroupKey   INTEGER NOT NULL REFERENCES UsageEstimateRuleGroup (UsageEstimateRuleGroupKey),
    CalculationOrder            INTEGER NOT NULL,
    Description                 TEXT,
    IsException                 INTEGER NOT NULL DEFAULT 0,
    ExceptionDescription        TEXT,
    ConditionFormulaKey         INTEGER NOT NULL DEFAULT 0,
    UsageEstimateFormulaKey     INTEGER NOT NULL DEFAULT 0,
    HighConditionFormulaKey     INTEGER NOT NULL DEFAULT 0,
    HighUsageEstimateFormulaKey INTEGER NOT NULL DEFAULT 0
);

-- Rule keys start at 2: both dialogs read key 1 as "create".
INSERT INTO sqlite_sequence (name, seq) VALUES ('UsageEstimateRule', 1);

CREATE TABLE UsageEstimationSetup (
    UsageEstimationSetupKey           INTEGER PRIMARY KEY AUTOINCREMENT,
    MaximumConsecutiveEstimations     INTEGER NOT NULL DEFAULT 0,
    DefaultCycleRouteRuleGroupKey     INTEGER REFERENCES UsageEstimateRuleGroup (UsageEstimateRuleGroupKey),
    DefaultSingleCycleRuleGroupKey    INTEGER REFERENCES UsageEstimateRuleGroup (UsageEstimateRuleGroupKey),
    DefaultSingleNonCycleRuleGroupKey INTEGER REFERENCES UsageEstimateRuleGroup (UsageEstimateRuleGroupKey),
    DefaultExchangeRemoveRuleGroupKey INTEGER REFERENCES UsageEstimateRuleGroup (UsageEstimateRuleGroupKey)
);

-- The formula events of business object Welririx.MeterManagement.Water.UsageEstimateSetup.
INSERT INTO WelririxEvent (ProductFamilyName, BusinessObjectName, Name) VALUES
    ('Welririx.MeterManagement.Water', 'UsageEstimateSetup', 'WaterUsageEstimateCondition'),
    ('Welririx.MeterManagement.Water', 'UsageEstimateSetup', 'WaterUsageEstimate'),
    ('Welririx.MeterManagement.Water', 'UsageEstimateSetup', 'WaterHighUsageEstimateCondition'),
    ('Welririx.MeterManagement.Water', 'UsageEstimateSetup', 'WaterHighUsageEstimate');
