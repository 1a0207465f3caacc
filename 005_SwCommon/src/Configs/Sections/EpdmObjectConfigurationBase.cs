/*
 * Shared base of Epdm folder and file entries: a ModelId key, a name rule, and two field lists,
 * ToSwPdm and FromSwPdm. PostDeserialize links each field back to this object and stamps it with
 * the direction of its list; GetTargetContext and the direction-change methods rely on those
 * links. CanChangeRuleMappingDirection decides whether a field may move to the other list and says
 * why not, and ChangeRuleMappingDirection performs the move.
 */
using System.Collections.Generic;
using System.Linq;
using SW.Common.Configs.Attributes;
using System;
using System.Text.RegularExpressions;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    public class EpdmObjectConfigurationBase : BasicConfigElement
    {
        public EpdmObjectConfigurationBase() { }

        /// <summary>
        /// Set by the derived constructors (File, Folder). A bare EpdmObjectConfigurationBase keeps
        /// the enum's default value.
        /// </summary>
        public MappingObjectType ObjectType { get; protected set; }
        
        [Configuration("ModelId", IsRequired = true, IsPrimaryKey = true)]
        public string ModelId { get; set; }

        [Configuration("NameRule", IsRequired = false)]
        public string NameRule { get; set; }

        /// <summary>
        /// The typed range variable casts each element to FieldConfiguration before MatchDirection
        /// filters it. The query is deferred, so it reads the list's current contents each time it
        /// is enumerated.
        /// </summary>
        public IEnumerable<FieldConfiguration> ToSwPdmFiltered(EpdmFieldDirection direction)
        {
            return (from FieldConfiguration field in ToSwPdm
                    where field.MatchDirection(direction)
                    select field);
        }


        public IEnumerable<FieldConfiguration> FromSwPdmFiltered(EpdmFieldDirection direction)
        {
            return (from FieldConfiguration field in FromSwPdm
                    where field.MatchDirection(direction)
                    select field);
        }


        /// <summary>
        /// EpdmFieldDirection.Any keeps every field with at least one of Create, Write or Search
        /// set, taken from both lists. A field with all three false is left out.
        /// </summary>
        public List<string> GetPdmRelatedPropertiesList()
        {
            return configurationHelper.
                GetPdmRelatedPropertiesList(ToSwPdmFiltered(EpdmFieldDirection.Any),
                FromSwPdmFiltered(EpdmFieldDirection.Any));
        }

        /// <summary>
        /// Back-links the list and each field to this object and sets each field's direction.
        /// GetTargetContext on a field dereferences ParentObjectConfig, so it depends on these
        /// links.
        /// </summary>
        public void UpdateFieldMappings(FieldsConfiguration fieldsList,
            FieldMappingDirection mappingDirection)
        {
            fieldsList.ParentObjectConfig = this;
            foreach (FieldConfiguration field in fieldsList)
            {
                field.ParentObjectConfig = this;
                field.MappingDirection = mappingDirection;
            }
        }
        /// <summary>
        /// Either list may be absent, so each is linked only when present. The base implementation
        /// runs after both.
        /// </summary>
        public override void PostDeserialize()
        {
            if (ToSwPdm != null)
            {
                UpdateFieldMappings(ToSwPdm, FieldMappingDirection.ToPDM);
            }
            if (FromSwPdm != null)
            {
                UpdateFieldMappings(FromSwPdm, FieldMappingDirection.FromPDM);
            }
            base.PostDeserialize();
        }

        [Configuration("ToSwPdm")]
        public FieldsConfiguration ToSwPdm { get; set; }

        [Configuration("FromSwPdm")]
        public FieldsConfiguration FromSwPdm { get; set; }

        public FieldsConfiguration GetFields()
        {
            return ConfigurationHelper.
                             GetFileFolderEpdmFields(ToSwPdm, FromSwPdm);
        }

        protected ConfigurationHelper configurationHelper = new ConfigurationHelper();

        /// <summary>
        /// Returns whether a field may move to newDirection's list, and fills restrictions with the
        /// reason when it may not. No variable reference records StaticValue, and two or more
        /// record ComplexMapping; both return false. A single reference must name the target
        /// context, its variable must not be ReadOnly or SerGen, and the target list must not
        /// already hold that name.
        /// </summary>
        public bool CanChangeRuleMappingDirection(FieldConfiguration rule, FieldMappingDirection newDirection,
            DorvodorConfigurationSection dorvodorConfig, out List<MappingRestriction> restrictions)
        {
            restrictions = new List<MappingRestriction>();
            // A null rule is refused without a restriction. A rule already in newDirection passes
            // without one.
            if (rule == null)
                return false;
            if (rule.MappingDirection == newDirection)
                return true;

            bool result = false;
            string origRule = rule.Value;
            string ruleName = rule.Name;
            // Counts the variable references with the pattern from RuleEvaluator; only the count
            // picks the branch below.
            Regex variableRx = new Regex(RuleEvaluator.VARIABLE_PATTERN,
                RegexOptions.Compiled | RegexOptions.Singleline |
                RegexOptions.IgnorePatternWhitespace);
            MatchCollection variableMatches = variableRx.Matches(origRule);
            int index = variableMatches.Count;
            if (index == 0)
            {
                restrictions.Add(new MappingRestriction(MappingDirectionRestiction.StaticValue, origRule));
            }
            else if (index == 1)
            {
                //can change when direction match
                string rule1 = variableMatches[0].Groups[1].Value;
                var obj = RuleEvaluator.GetObjectFromRule(rule1);
                // Computed for newDirection from the parent's ModelId and ObjectType, so the rule
                // must already refer to the context the field would map to.
                string targetContext = ConfigurationHelper.GetTargetContext(rule.ParentObjectConfig.ModelId, rule.ParentObjectConfig.ObjectType, newDirection, dorvodorConfig);
                if (!obj.Equals(targetContext))
                {
                    restrictions.Add(new MappingRestriction(MappingDirectionRestiction.NotAllowedTargetObject, origRule));
                    return false;
                }

                // This is the same call ChangeRuleMappingDirection makes, so both agree on the
                // name the moved field will get.
                var var = RuleEvaluator.GetVarFromRule(rule1, (char)0);
                // A variable unknown to the dorvodor contexts is not blocked here. Only a found
                // entry can refuse, with ReadOnly checked before SerGen.
                DorvodorFieldContextConfiguration dorvodorFieldContext = dorvodorConfig.FindVariableConfiguration(obj, var);
                if (dorvodorFieldContext != null)
                {
                    if (dorvodorFieldContext.ReadOnly)
                    {
                        restrictions.Add(new MappingRestriction(MappingDirectionRestiction.ReadonlyTarget, origRule));
                        return false;
                    }
                    if (dorvodorFieldContext.SerGen)
                    {
                        restrictions.Add(new MappingRestriction(MappingDirectionRestiction.NotAllowedTargetObject, origRule));
                        return false;
                    }
                }
                // The list the field would land in. ChangeRuleMappingDirection renames the field
                // to this variable, so an existing entry under that key would collide.
                var fieldsList = newDirection == FieldMappingDirection.FromPDM ?
                        FromSwPdm : ToSwPdm;
                if (fieldsList[var] != null)
                {
                    restrictions.Add(new MappingRestriction(MappingDirectionRestiction.DuplicatedMapping, origRule));
                    return false;
                }
                result = true;
            }
            else
            {
                restrictions.Add(new MappingRestriction(MappingDirectionRestiction.ComplexMapping, origRule));
            }
            return result;
        }

        /// <summary>
        /// Moves the field without the checks of CanChangeRuleMappingDirection. Only a rule with
        /// exactly one variable reference is moved; any other rule returns false untouched. The
        /// field is renamed to its variable, and its Value is rebuilt by FormatRule from the old
        /// name and a target context.
        /// </summary>
        public bool ChangeRuleMappingDirection(FieldConfiguration rule, FieldMappingDirection newDirection,
            DorvodorConfigurationSection dorvodorConfig)
        {
            bool result = false;
            string origRule = rule.Value;
            string ruleName = rule.Name;
            Regex variableRx = new Regex(RuleEvaluator.VARIABLE_PATTERN,
                RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
            MatchCollection variableMatches = variableRx.Matches(origRule);
            if (variableMatches.Count == 1)
            {
                //can change when direction match
                string rule1 = variableMatches[0].Groups[1].Value;
                // Unlike the check method, this computes the context from the field's current
                // direction, before MappingDirection is overwritten below.
                string targetContext = ConfigurationHelper.GetTargetContext(rule.ParentObjectConfig.ModelId, rule.ParentObjectConfig.ObjectType, rule.MappingDirection, dorvodorConfig);
                var var = RuleEvaluator.GetVarFromRule(rule1, (char)0);
                // Source and target are opposite lists: moving to FromPDM takes the field out of
                // ToSwPdm and adds it to FromSwPdm, and vice versa.
                FieldsConfiguration origFieldsList = newDirection == FieldMappingDirection.FromPDM ?
                    ToSwPdm : FromSwPdm;
                FieldsConfiguration targetFieldsList = newDirection == FieldMappingDirection.FromPDM ?
                        FromSwPdm : ToSwPdm;
                rule.MappingDirection = newDirection;
                rule.Name = var;
                // ruleName still holds the Name captured before the rename, so the new Value
                // refers to the field's previous name.
                rule.Value = RuleEvaluator.FormatRule(ruleName, targetContext);
                origFieldsList.RemoveElement(ruleName);
                targetFieldsList.AddElement(rule.Name, rule);
                result = true;
            }
            return result;
        }
    }
}
