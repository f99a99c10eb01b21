-- Sample formulas (event handlers) that the host puts into a new database, a few for each of the
-- usage estimation events, so that a user can pick one.
INSERT INTO EventHandler (EventKey, HandlerDisplayName)
    SELECT e.EventKey, f.DisplayName
    FROM WelririxEvent e
    JOIN (SELECT 'WaterUsageEstimateCondition' AS EventName, 'Reads of last year exist' AS DisplayName
          UNION ALL SELECT 'WaterUsageEstimateCondition', 'Meter read at least twice'
          UNION ALL SELECT 'WaterUsageEstimate', 'Same period of last year'
          UNION ALL SELECT 'WaterUsageEstimate', 'Average daily usage'
          UNION ALL SELECT 'WaterHighUsageEstimateCondition', 'Usage above twice the average'
          UNION ALL SELECT 'WaterHighUsageEstimateCondition', 'Leak suspected'
          UNION ALL SELECT 'WaterHighUsageEstimate', 'Highest usage of last year'
          UNION ALL SELECT 'WaterHighUsageEstimate', 'Average plus one deviation') f ON f.EventName = e.Name
    WHERE e.BusinessObjectName = 'UsageEstimateSetup';
