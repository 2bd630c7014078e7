-- HIS stand-in, fee dictionary: read by the hospital-side API stand-in (stubs/HisApi) for ModExtractController
-- "source" (distinct charge_name with its smallest code, paged) and by the mod_dic 'itemsql' query that
-- ModExtractService.AddItems runs for "items" (one column: the fee types, each becomes a default mod_item).
CREATE TABLE dic_fee (
  code VARCHAR(20) NOT NULL,
  charge_name VARCHAR(100) NULL,
  fee_type VARCHAR(50) NOT NULL
) DEFAULT CHARSET=utf8mb4;

INSERT INTO dic_fee (code, charge_name, fee_type) VALUES
('F001', '普通挂号', '挂号费'),
('F002', '专家挂号', '挂号费'),
('F010', '血常规', '化验费'),
('F011', '肝功能', '化验费'),
('F012', '血常规', '化验费'),
('F020', 'CT平扫', '检查费'),
('F021', '彩超', '检查费'),
('F030', '阑尾切除术', '手术费'),
('F040', '静脉输液', '治疗费'),
('F050', '普通床位', '床位费'),
('F060', '', '其他费'),
('F061', NULL, '其他费');
