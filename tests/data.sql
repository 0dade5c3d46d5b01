insert into collinfo values (1, 'Main College', 'Common Trust'), (2, 'Second College', 'X')
insert into New_InsSettings values ('UseCommonCollegeCode', '1', 1), ('UseCommonCollegeCode', '2', 2), ('UseCommonCollegeCode', '1', 3)
insert into user_color values (1, 1, '#123456'), (2, 1, '0')
insert into usermaster values (1, 'staff', 'pw', 'Staff Full', 1, '5;6', 'S1'), (2, 'clerk', 'pw', 'Clerk Full', 1, '', ''),
    (3, 'zero', 'pw', 'Zero Full', 2, '0', 'S3'), (4, 'minus', 'pw', 'Minus Full', 2, '-1', '')
insert into staffmaster values ('S1', 'Staff Name'), ('S3', 'Old Staff')
insert into stafftrans values ('S1', 'D1', 'P1', 1), ('S3', 'D1', 'P1', 0)
insert into desig_master values ('D1', 'Professor', 1)
insert into Department values ('P1', 'MECH')
insert into Security_Rights_Details values ('Charts', 'Charts', 1205, 'old', 'Old', 'old.aspx', '', 9, 4),
    ('Charts', 'Charts', 1201, 'old', 'Old', 'old.aspx', '', 8, 4), ('Charts', 'Report', 1300, 'R1', 'Fees', 'feereport.aspx', '', 1, 2)
insert into security_user_right values (1205, 5, null), (1201, 5, null), (1300, 5, null), (1202, 6, null),
    (1203, null, 2), (1204, null, 3), (1206, null, 4)
