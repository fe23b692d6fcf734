if object_id('tempdb..#FNMSSessionOptions') is not null drop table #FNMSSessionOptions;
select [name], [value] into #FNMSSessionOptions from (
select '@TenantUID' as [name], '${fnmsTenantUID}' as [value]
${fnmsComplianceComputerStatusID}
) as options;
